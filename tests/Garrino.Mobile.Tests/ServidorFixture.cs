using System;
using System.Text;
using System.Threading.Tasks;
using Android.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Server;
using Xunit;

namespace Garrino.Mobile.Tests
{
    // The server in-process on a free port and the app's settings pointed at it (AppEnvironment gives the data folder).
    public class ServidorFixture : IDisposable
    {
        public Servidor Servidor { get; }

        public ServidorFixture()
        {
            Servidor = Servidor.Start(0);
            Environment.SetEnvironmentVariable("BITVISE_KEY", Convert.ToBase64String(Encoding.UTF8.GetBytes(Servidor.Firewall)));
            Environment.SetEnvironmentVariable("BITVISE_KEY4", Convert.ToBase64String(Encoding.UTF8.GetBytes(Servidor.Sincronizador)));
            BucketController.InicializarBucket();
            BucketRegistroController.InicializarBucket();
        }

        public void Dispose()
        {
            Servidor.Stop();
        }

        // A new member of their own (no purchase yet) at Garrino Centro, so what each test adds lists alone.
        public Usuario Socio() => Servidor.Datos.Registrar(new Usuario { Email = $"socio.{Guid.NewGuid():N}@correo.example", Password = "Socio#1", FirstName = "Rosa", LastName = "Vela", DefaultStoreId = 1 });

        // Signs in on the launcher as a person does and, given a tab, opens it.
        public static Phone Entrar(string cuenta, string clave, string pestana = null)
        {
            SessionController.SignOut();
            var phone = new Phone(typeof(LauncherActivity).Assembly);
            phone.Boot();
            Assert.True(phone.Wait());
            phone.Type("accountEditText", cuenta);
            phone.Type("passwordEditText", clave);
            phone.Click("signInButton");
            Assert.True(phone.Wait());
            if (pestana != null)
            {
                phone.Click(pestana);
                Assert.True(phone.Wait());
            }
            return phone;
        }

        public static string Texto(Phone phone, string id, int item = 0) => ((TextView)phone.Find(id, item)).Text;

        // Runs the commands, letting the app finish each: what the device told (toasts...) and the screen after the last.
        public static string Hacer(Phone phone, params string[] lineas)
        {
            string visto = "";
            foreach (var linea in lineas)
            {
                visto = phone.Run(linea);
                Assert.True(phone.Wait());
                Assert.DoesNotContain("error:", visto);
                Assert.DoesNotContain("crash:", visto);
                visto += phone.Events() + phone.Screen();
            }
            return visto;
        }

        // Waits for an app call that reports (status, message) through its callback.
        public static async Task<(RequestStatusEnum Estado, string Mensaje)> Llamar(Action<Action<RequestStatusEnum, string>> llamada)
        {
            var respuesta = new TaskCompletionSource<(RequestStatusEnum, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            llamada((estado, mensaje) => respuesta.TrySetResult((estado, mensaje)));
            return await respuesta.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        // Runs a controller's Sincronizar and waits until the Sincronizador reports its bucket done.
        public static async Task Sincronizar(int bucketId, Action sincronizar)
        {
            var listo = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler terminado = (sender, e) => { if ((int)sender == bucketId) listo.TrySetResult(); };
            Sincronizador.BucketSincronizado += terminado;
            try
            {
                sincronizar();
                await listo.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                Sincronizador.BucketSincronizado -= terminado;
            }
        }
    }

    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture> { }
}
