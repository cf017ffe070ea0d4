/*
 * Drives the catalogues tab and the notifications screen on a Device Phone against the in-process
 * server. Notificar writes notifications straight into the server's table under its data lock. It
 * numbers them from a static counter that starts at 900000, so ids never repeat across the tests
 * and instances that share the server. Titles and messages carry the id, so a check can find a
 * given row. Catalogos signs in on the catalogues tab and Avisos opens the list from the bell
 * button. Tests that change process-wide state (denied permissions, the gateway address) put it
 * back in finally blocks, so later tests in the collection start from the usual settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garrino.Mobile.Tests
{
    // The catalogues tab and the notifications screen on the Device, against the server in-process.
    [Collection("Servidor")]
    public class CatalogosNotificacionesTests
    {
        /// <summary>
        /// Static because xUnit makes a new instance of the class for every test, and a
        /// per-instance counter would hand out the same ids again.
        /// </summary>
        static long ultimaNotificacion = 900000;
        readonly ServidorFixture fixture;

        public CatalogosNotificacionesTests(ServidorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// In CadaTipoDeAvisoSeAbreYElContadorBaja, type 1 opens a dialog, type 2 opens the browser
        /// on url, and type 3 opens the order named by orden.
        /// </summary>
        long Notificar(Usuario socio, int tipo, DateTime fecha, bool leida = false, string url = null, long? orden = null)
        {
            long id = Interlocked.Increment(ref ultimaNotificacion);
            lock (fixture.Servidor.Datos.Candado)
                ((JArray)fixture.Servidor.Datos.Tabla("notificaciones")).Add(JObject.FromObject(new
                {
                    NotificacionId = id, MembershipNumber = socio.MembershipNumber, TipoNotificacionId = tipo, Titulo = $"Aviso {id}",
                    Mensaje = $"Mensaje {id}", URL = url, OrdenId = orden, Leida = leida, FechaCreacion = fecha,
                }));
            return id;
        }

        // Signs in on the launcher and opens the catalogues tab.
        static Phone Catalogos(Usuario socio) => ServidorFixture.Entrar(socio.Email, socio.Password, "catalogsTab");

        static Phone Avisos(Phone phone)
        {
            phone.Click("btnNotifications");
            Assert.True(phone.Wait());
            Assert.IsType<NotificationListActivity>(phone.Activity);
            return phone;
        }

        /// <summary>
        /// The counter reads "&lt;shown&gt; de &lt;total&gt;", for example "10 de 30".
        /// </summary>
        static string Contador(Phone phone) => ((TextView)phone.Find("notificationsCountTextView")).Text;

        [Fact]
        public void UnCatalogoSeDescargaEnDescargas()
        {
            var phone = Catalogos(fixture.Socio());
            var pantalla = phone.Screen();
            // A new member has no notifications, so no badge appears over the three catalogues.
            Assert.Contains("recycler RecyclerView 3 items", pantalla);
            Assert.Contains("1: ivNotification image https://images.garrino.example/app/cat_1.jpg", pantalla);
            Assert.DoesNotContain("tilNotificationBadge", pantalla);
            Assert.DoesNotContain("tilBadge", pantalla);

            // The events read here are thrown away, so the next Events call holds only what the
            // click caused.
            phone.Events();
            phone.Click("recycler", 2);
            Assert.True(phone.Wait());

            var eventos = phone.Events();
            Assert.Contains("downloads: opened the Downloads list", eventos);
            var archivo = eventos.Split('\n').Single(l => l.StartsWith("download: 2 -> ")).Substring("download: 2 -> ".Length);
            Assert.Equal("Download", Path.GetFileName(Path.GetDirectoryName(archivo)));
            // The server writes its PDFs as Latin-1, so reading them back that way keeps the Ñ in
            // the catalogue name as written.
            var pdf = File.ReadAllText(archivo, System.Text.Encoding.Latin1);
            Assert.StartsWith("%PDF", pdf);
            // The server's PDF starts with the catalogue's name, so finding it shows the right
            // catalogue was saved.
            Assert.Contains("CABALLERO OTOÑO INVIERNO 2024", pdf);
        }

        [Fact]
        public void SinPermisoNoSeDescargaYSeAvisa()
        {
            var phone = Catalogos(fixture.Socio());
            // DeniedPermissions is shared by the whole process, so the permission is given back in
            // finally even when an assertion fails.
            ActivityThread.DeniedPermissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            try
            {
                phone.Events();
                phone.Click("recycler", 1);
                Assert.True(phone.Wait());

                Assert.DoesNotContain("download", phone.Events());
                var aviso = ParametroController.GetParametroValor("PermisoDenegado");
                Assert.NotEmpty(aviso);
                // The dialog must show the text of the PermisoDenegado parameter, in quotes.
                Assert.Contains($"\"{aviso}\"", phone.Screen().Split("-- dialog").Last());
            }
            finally
            {
                ActivityThread.DeniedPermissions.Remove(Android.Manifest.Permission.WriteExternalStorage);
            }
        }

        [Fact]
        public void CadaTipoDeAvisoSeAbreYElContadorBaja()
        {
            var socio = fixture.Socio();
            // The order exists on the server so that the type 3 notification can point at it
            // through OrdenId.
            var pedido = Server.Pedido.Agregar(fixture.Servidor.Datos, new Pedido
            {
                ProfileId = socio.ProfileId, Fecha = new DateTime(2024, 6, 1), Estatus = "Processing", MetodoPago = "Card", Tarjeta = "1111",
                MetodoEnvio = "AddressShipping", Envio = 149, Lineas = { new LineaPedido { ProductId = 158642, Sku = "15864203", Cantidad = 1, Precio = 899 } },
            });
            // Dates fall from June 4 to June 1, so the list, newest first, shows the info notice
            // in row 1 and the already-read one in row 4. The badge counts the three unread.
            long info = Notificar(socio, 1, new DateTime(2024, 6, 4));
            Notificar(socio, 2, new DateTime(2024, 6, 3), url: "https://garrino.example/rebajas");
            Notificar(socio, 3, new DateTime(2024, 6, 2), orden: pedido.Id);
            Notificar(socio, 1, new DateTime(2024, 6, 1), leida: true);
            var phone = Catalogos(socio);
            Assert.Contains("tilNotificationBadge TextView \"3\"", phone.Screen());
            // Counts the recorded uses of feature 2 before the list opens; opening it must record
            // exactly one more.
            int usos = fixture.Servidor.Datos.FuncionalidadesUsadas.Count(f => f.Funcionalidad == 2);

            Avisos(phone);
            Assert.Equal(usos + 1, fixture.Servidor.Datos.FuncionalidadesUsadas.Count(f => f.Funcionalidad == 2));
            var lista = phone.Screen();
            Assert.Contains($"1: notificationUnreadTextView \"Nueva\"; notificationTitleTextView \"Aviso {info}\"; notificationMessageTextView \"Mensaje {info}\"", lista);
            Assert.Contains("3: notificationUnreadTextView \"Nueva\"", lista);
            // Row 4 starts with its title and has no "Nueva" label, because that notification was
            // created as read.
            Assert.Contains("4: notificationTitleTextView", lista);

            phone.Click("notificationsRecyclerView", 1);
            Assert.True(phone.Wait());
            var dialogo = phone.Screen().Split("-- dialog").Last();
            Assert.Contains($"\"Aviso {info}\"", dialogo);
            Assert.Contains($"\"Mensaje {info}\"", dialogo);
            phone.Ok();
            // Once its dialog is seen, row 1 loses its "Nueva" label and the unread count drops
            // from 3 to 2.
            Assert.Contains("1: notificationTitleTextView", phone.Screen());
            Assert.Equal(2, NotificationController.NotificacionesNoLeidas);

            phone.Events();
            phone.Click("notificationsRecyclerView", 2);
            Assert.True(phone.Wait());
            Assert.Contains("browser: https://garrino.example/rebajas", phone.Events());
            phone.Back();
            // Opening the link marks that notice as read too, so back on the tab the badge shows
            // 1.
            Assert.Contains("tilNotificationBadge TextView \"1\"", phone.Screen());

            Avisos(phone).Click("notificationsRecyclerView", 3);
            Assert.True(phone.Wait());
            // The orders tab takes OrderListFragment.OrderIdExtra and opens that order.
            Assert.True(ActivityThread.Activities.OfType<NavigationActivity>().Single().FindViewById<RadioButton>(Resource.Id.ordersTab).Checked);
            Assert.IsType<OrderDetailsActivity>(phone.Activity);
            Assert.Contains($"folioTextView \"{pedido.Id}\"", phone.Screen());
            // The order notice was the last unread one, so the count reaches 0.
            Assert.Equal(0, NotificationController.NotificacionesNoLeidas);
        }

        // Handlers on an app-wide event: a tab's view adds its own and takes them off when it goes.
        static int Manejadores(Type tipo, string evento) =>
            ((Delegate)tipo.GetField(evento, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;

        [Fact]
        public void CambiarDePestanaNoAcumulaManejadores()
        {
            var phone = Catalogos(fixture.Socio());
            int avisos = Manejadores(typeof(NotificationController), "ActualizarNumeroNotificaciones"), favoritos = Manejadores(typeof(ProductDetailsActivity), "CambioFavorito");

            // A full round of every tab ends back on catalogues, so the handler counts must match
            // those taken before.
            ServidorFixture.Hacer(phone, "click productsTab", "click ordersTab", "click profileTab", "click catalogsTab");
            Assert.Equal(avisos, Manejadores(typeof(NotificationController), "ActualizarNumeroNotificaciones"));
            Assert.Equal(favoritos, Manejadores(typeof(ProductDetailsActivity), "CambioFavorito"));
        }

        [Fact]
        public async Task SinRedLaRecargaConservaLosAvisos()
        {
            var socio = fixture.Socio();
            Notificar(socio, 1, new DateTime(2024, 6, 1));
            Avisos(Catalogos(socio));
            string gateway = Remote.ServerGateway;
            // Nothing listens on port 1 of the loopback address, so every gateway request fails
            // until finally restores the address.
            Remote.ServerGateway = "http://127.0.0.1:1/gw/";
            try
            {
                NotificationController.ReiniciarDatos();
                Assert.NotEqual(RequestStatusEnum.Success, (await ServidorFixture.Llamar(cb => NotificationController.GetNotificaciones((s, m) => cb(s, m)))).Estado);
            }
            finally
            {
                Remote.ServerGateway = gateway;
            }
            // Even after the reset and a failed reload, the one notification from before is still
            // in the local list.
            Assert.Single(NotificationController.GetAllLocalData());
        }

        [Fact]
        public void LaListaParaEnElTotalOEnUnaPaginaCorta()
        {
            var socio = fixture.Socio();
            for (int i = 0; i < 30; i++)
                Notificar(socio, 1, new DateTime(2024, 1, 1).AddHours(i));
            var phone = Avisos(Catalogos(socio));
            // The page size is the parameter CantidadCargaNotificaciones as the app read it (10, or 30 without it).
            int pagina = int.Parse(Contador(phone).Split(' ')[0]);
            Assert.Contains(pagina, new[] { 10, 30 });

            // Clicks "load more" until the button is gone, checks that everything is shown, and
            // returns how many clicks that took.
            int Paginar(int total)
            {
                Assert.Equal($"{pagina} de {total}", Contador(phone));
                int clics = 0;
                while (phone.Screen().Contains("notificationsLoadMoreButton"))
                {
                    phone.Click("notificationsLoadMoreButton");
                    Assert.True(phone.Wait());
                    clics++;
                }
                Assert.Equal($"{total} de {total}", Contador(phone));
                Assert.Contains($"notificationsRecyclerView RecyclerView {total} items", phone.Screen());
                return clics;
            }

            // 30 is a whole number of pages: the last full page reaches the total and no more is asked.
            Assert.Equal(30 / pagina - 1, Paginar(30));

            for (int i = 0; i < 5; i++)
                Notificar(socio, 2, new DateTime(2023, 1, 1).AddHours(i), url: "https://garrino.example");
            phone.Back();
            // Going back and reopening the list reloads it, so the new total of 35 is seen.
            Avisos(phone);
            // 35 ends with a short page of 5.
            Assert.Equal(35 / pagina, Paginar(35));
        }
    }
}
