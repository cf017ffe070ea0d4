/*
 * Drives the orders tab on a simulated phone against the in-process server, seeding orders
 * straight into the server's data and reading the rendered screen back. Tests sign in with
 * Pedidos, open an order with Abrir and compare the visible order numbers from Numeros, so list
 * assertions depend on the rows the RecyclerView has bound. Screen text, dialog sections after the
 * last "-- dialog" marker, and recorded events such as clipboard copies and browser launches are
 * what the tests observe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Server;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // The orders tab on the Device: history, sort, an order's details, references and tracking, against the server in-process.
    [Collection("Servidor")]
    public class PedidosTests
    {
        readonly ServidorFixture fixture;

        public PedidosTests(ServidorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Seeds one order for the member in the server's data: a single line of one unit at 899
        /// plus 149 shipping, sent by Estafeta with no tracking guide unless the caller passes a
        /// carrier and guide.
        /// </summary>
        Pedido Agregar(Usuario socio, DateTime fecha, string paqueteria = "Estafeta", string guia = null) =>
            Server.Pedido.Agregar(fixture.Servidor.Datos, new Pedido
            {
                ProfileId = socio.ProfileId, Fecha = fecha, Estatus = "Processing", MetodoPago = "Card", Tarjeta = "1111",
                MetodoEnvio = "AddressShipping", Paqueteria = paqueteria, Guia = guia, Envio = 149,
                Lineas = { new LineaPedido { ProductId = 158642, Sku = "15864203", Cantidad = 1, Precio = 899 } },
            });

        // Signs in on the launcher and opens the orders tab.
        static Phone Pedidos(string cuenta, string clave) => Entrar(cuenta, clave, "ordersTab");

        static Phone Abrir(Phone phone, long pedido)
        {
            var numeros = Numeros(phone);
            // Click takes the row position one past the index in Numeros, so the first listed
            // order is position 1.
            phone.Click("order_list_recycler_view", numeros.IndexOf(pedido.ToString()) + 1);
            Assert.True(phone.Wait());
            Assert.IsType<OrderDetailsActivity>(phone.Activity);
            return phone;
        }

        static List<string> Numeros(Phone phone)
        {
            // Only children the RecyclerView has laid out are read, so a row that was never bound
            // is missing from the result.
            var lista = (RecyclerView)phone.Find("order_list_recycler_view");
            return Enumerable.Range(0, lista.ChildCount).Select(i => lista.GetChildAt(i).FindViewById<TextView>(Resource.Id.order_number_text_view).Text).ToList();
        }

        [Fact]
        public void ElHistorialPaginaHastaElTotal()
        {
            var socio = fixture.Socio();
            // 21 orders: pages of 10, 10 and 1; the last is asked for when its placeholder row is bound.
            var pedidos = Enumerable.Range(0, 21).Select(i => Agregar(socio, new DateTime(2024, 1, 1).AddDays(i)).Id).ToList();

            var phone = Pedidos(socio.Email, socio.Password);

            // Dates rise with the index and the list shows newest first, so the expected numbers
            // are the creation order reversed.
            Assert.Equal(pedidos.AsEnumerable().Reverse().Select(p => p.ToString()), Numeros(phone));
            // All 21 rows counted as loaded, with the complete flag set, show that the third page
            // holding the last order was fetched.
            Assert.Equal(21, OrderController.GetOrdenesCargadas());
            Assert.True(OrderController.CargaCompleta);
        }

        [Fact]
        public void ElOrdenSeEligeEnElDialogo()
        {
            var socio = fixture.Socio();
            // Created oldest, then newest, then middle, so the list order can only come from the
            // dates and not from creation or id order.
            long viejo = Agregar(socio, new DateTime(2024, 3, 1)).Id, nuevo = Agregar(socio, new DateTime(2024, 5, 1)).Id, medio = Agregar(socio, new DateTime(2024, 4, 1)).Id;
            var phone = Pedidos(socio.Email, socio.Password);
            Assert.Equal(new[] { nuevo, medio, viejo }.Select(p => p.ToString()), Numeros(phone));

            // Opens the sort dialog, chooses oldest first and confirms; Wait lets the reloaded
            // list settle before it is read.
            phone.Click("sort_button");
            phone.Click("menos_recientes_radio");
            phone.Click("okImageView");
            Assert.True(phone.Wait());
            Assert.Equal(new[] { viejo, medio, nuevo }.Select(p => p.ToString()), Numeros(phone));

            phone.Click("sort_button");
            phone.Click("mas_recientes_radio");
            phone.Click("okImageView");
            Assert.True(phone.Wait());
            Assert.Equal(new[] { nuevo, medio, viejo }.Select(p => p.ToString()), Numeros(phone));
        }

        [Fact]
        public void ElDetalleMuestraResumenProductosYCopiaLaGuia()
        {
            // Order 300101 belongs to the seeded account and ships by Estafeta with a guide, which
            // the copy and tracking checks rely on.
            var phone = Abrir(Pedidos("ana.lopez@correo.example", "Garrino2024"), 300101);
            var pantalla = phone.Screen();
            // The summary row's placeholder is the screen's own, not put into the order's products.
            Assert.DoesNotContain(null, OrderController.OrdenDetalle.Products);

            Assert.Contains("folioTextView \"300101\"", pantalla);
            Assert.Contains("addressTextView \"Calle Azucenas 123, Del Valle, San Pedro Garza García, Nuevo León, C.P. 66220\"", pantalla);
            Assert.Contains("statusLongNameTextView \"Entregado\"", pantalla);
            Assert.Contains("paidTextView \"Pagado\"", pantalla);
            Assert.DoesNotContain("lastDayPaymentTextView", pantalla);
            Assert.Contains("titleTextView \"Zapatilla Bianca\"; codeTextView \"632261\"; sizeTextView \"Talla: 24\"; unitsTextView \"Cantidad: 1\"", pantalla);
            // The expected total is formatted with the current culture's currency format, so it
            // matches the screen in any locale.
            Assert.Contains($"totalTextView \"{908.0:C}\"", pantalla);

            // Calling Events first discards what was recorded so far, so the next call holds only
            // the copy's clipboard event.
            phone.Events();
            phone.Click("shippingCodeCopyButton");
            Assert.Contains("clipboard: EST7001002003", phone.Events());
        }

        [Fact]
        public void LosDetallesDelPagoDesglosanElTotal()
        {
            var phone = Abrir(Pedidos("ana.lopez@correo.example", "Garrino2024"), 300102);

            phone.Click("paymentDetailsSeeButton");

            // The dialog's widgets come after the last "-- dialog" marker in the screen dump.
            var dialogo = phone.Screen().Split("-- dialog").Last();
            Assert.Contains("paymentMethodTextView TextView \"Saldo a favor\"", dialogo);
            Assert.Contains($"itemNameTextView \"Descuento\"; itemPriceTextView \"{-150.0:C}\"", dialogo);
            Assert.Contains($"itemNameTextView \"Saldo a favor\"; itemPriceTextView \"{-250.5:C}\"", dialogo);
            // Discount and store credit are listed as negative amounts, and the paid total is
            // 1263.48 in the current currency format.
            Assert.Contains($"paymentTotalTextView TextView \"{1263.48:C}\"", dialogo);
        }

        [Fact]
        public void UnProductoDelPedidoYLaDevolucionSeAbren()
        {
            var phone = Abrir(Pedidos("ana.lopez@correo.example", "Garrino2024"), 300102);

            phone.Click("requestDevolutionButton");
            Assert.IsType<ReturnListActivity>(phone.Activity);
            Assert.Contains("returnTitleTextView TextView \"Devolución del pedido 300102\"", phone.Screen());
            Assert.Equal(2, ((RecyclerView)phone.Find("returnRecyclerView")).ChildCount);

            phone.Back();
            // Back returns to the order details, where position 3 of its recycler opens the
            // product with id 158671.
            phone.Click("recyclerView", 3);
            Assert.IsType<ProductDetailsActivity>(phone.Activity);
            Assert.Equal(158671, phone.Activity.Intent.GetLongExtra(ProductDetailsActivity.ProductIdExtra, 0));
        }

        [Fact]
        public async Task UnPagoEnEfectivoTraeSusReferenciasPorBanco()
        {
            var socio = fixture.Socio();
            var phone = Pedidos(socio.Email, socio.Password);
            // A fresh member starts with no orders, so the empty-list message shows.
            Assert.Contains("\"Aún no tienes pedidos.\"", phone.Screen());

            var linea = new CartProductController { ProductId = 370210, Sku = "37021003", Quantity = 1 };
            // Llamar wraps the callback API in a task that yields the status and message; the
            // message is printed when the status is not Success.
            var agregado = await Llamar(cb => CartController.AgregarEditarProductoRemote(linea, true, (s, m) => cb(s, m)));
            Assert.True(agregado.Estado == RequestStatusEnum.Success, agregado.Mensaje);
            var (estado, mensaje) = await Llamar(cb => new CartController().RegistrarOrden(PaymentMethodEnum.Cash, ShippingMethodEnum.StorePickUp, "", null, null, false, false, "0", "1", (s, m) => cb(s, m)));
            Assert.True(estado == RequestStatusEnum.Success, mensaje);
            // The newest row of this member in the server's pedidos table is the order just
            // placed; its payment references are what the screen must show.
            var pedido = fixture.Servidor.Datos.Tabla("pedidos").Last(p => (long)p["ProfileId"] == socio.ProfileId).ToObject<Pedido>();

            // The order was placed outside the screen, so the list is reloaded before it can be
            // opened.
            phone.Click("volver_cargar_button");
            Assert.True(phone.Wait());
            Abrir(phone, pedido.Id);

            var pantalla = phone.Screen();
            Assert.Contains("paidTextView \"Pendiente de pago\"", pantalla);
            Assert.Contains("lastDayPaymentTextView", pantalla);
            Assert.Contains($"paymentCodeTextView \"{pedido.ReferenciaPago.PaynetRefCode}\"", pantalla);
            var referencias = new Dictionary<string, string>
            {
                { "Banorte", pedido.ReferenciaPago.DvAppBanorte }, { "BBVA Bancomer", pedido.ReferenciaPago.DvAppBancomer }, { "Santander", pedido.ReferenciaPago.DvAppSantander },
                { "Citibanamex", pedido.ReferenciaPago.DvAppBanamex }, { "HSBC", pedido.ReferenciaPago.DvAppHsbc },
            };
            // Each bank row shows the bank name, an account made of digits and spaces, and that
            // bank's own reference; names and references go into the regular expression as they
            // are.
            foreach (var (banco, referencia) in referencias)
                Assert.Matches($"bankTextView \"{banco}\"; bankCountTextView \"[0-9 ]+\"; bankReferenceTextView \"{referencia}\"", pantalla);
            Assert.DoesNotContain("trackingSeeButton", pantalla);

            phone.Events();
            phone.Click("paymentCodeCopyButton");
            Assert.Contains($"clipboard: {pedido.ReferenciaPago.PaynetRefCode}", phone.Events());
        }

        [Fact]
        public void ElRastreoDependeDeLaPaqueteria()
        {
            // An Estafeta guide is tracked inside the app, in a dialog.
            var phone = Abrir(Pedidos("ana.lopez@correo.example", "Garrino2024"), 300101);
            phone.Click("trackingSeeButton");
            Assert.True(phone.Wait());
            var dialogo = phone.Screen().Split("-- dialog").Last();
            Assert.Contains("trackGuideTextView TextView \"Estafeta EST7001002003\"", dialogo);
            Assert.Contains("1: trackDateTextView", dialogo);
            // Row 1, the part before the "2: " marker, is the Entregado event, and the rows run to
            // at least 4.
            Assert.Contains("trackDescriptionTextView \"Entregado\"", dialogo.Split("2: ")[0]);
            Assert.Contains("4: trackDateTextView", dialogo);
            // Ok closes the tracking dialog so that Back leaves the order details.
            phone.Ok();

            phone.Back();
            Abrir(phone, 300102).Events();
            phone.Click("trackingSeeButton");
            // A DHL guide instead opens the carrier's page with the guide in the query.
            Assert.Contains("browser: https://www.dhl.example/rastreo?guia=DHL5544332211", phone.Events());
        }

        [Fact]
        public void OtraPaqueteriaAbreSuPaginaYSinGuiaNoHayRastreo()
        {
            var socio = fixture.Socio();
            // A Redpack order with a guide and an Estafeta order without one, using Agregar's
            // defaults.
            long otra = Agregar(socio, new DateTime(2024, 6, 1), "Redpack", "RP123").Id, sinGuia = Agregar(socio, new DateTime(2024, 6, 2)).Id;
            var phone = Pedidos(socio.Email, socio.Password);

            Abrir(phone, otra).Events();
            phone.Click("trackingSeeButton");
            // Another carrier opens the general tracking page, without the guide in the address.
            Assert.Contains("browser: https://garrino.example/rastreo", phone.Events());

            phone.Click("backButton");
            Abrir(phone, sinGuia).Click("trackingSeeButton");
            Assert.True(phone.Wait());
            // Without a guide no page opens; a message dialog explains that tracking starts once
            // the carrier picks up the order.
            Assert.Contains("message TextView \"Tu pedido aún no tiene guía de envío; podrás rastrearlo cuando la paquetería lo recoja.\"", phone.Screen());
        }
    }
}
