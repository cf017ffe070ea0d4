/*
 * Drives the app's product detail, cart and checkout screens on a Device Phone and checks both
 * what the screens show and what the in-process server stored. Each test makes a brand-new member
 * with Socio, so every cart starts empty and counts as a first purchase. It then reaches the
 * Alessa detail through Alessa, or a filled cart through Carrito, which builds on Alessa. Checks
 * read view texts by id and list position, the local cart in CartController, and the server's cart
 * and its pedidos table. Being in the "Servidor" collection, these tests share one server with the
 * other classes there, and xUnit does not run them in parallel with each other.
 */
using System;
using System.Linq;
using Android.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Entidades;
using Garrino.Mobile.Server;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // Product details, cart and checkout on the Device against the server in-process.
    [Collection("Servidor")]
    public class CarritoTests
    {
        readonly ServidorFixture fixture;

        /// <summary>
        /// xUnit passes in the collection's shared fixture, so every test in the class talks to the
        /// same server and data.
        /// </summary>
        public CarritoTests(ServidorFixture fixture) => this.fixture = fixture;

        // A new member (first purchase) at Garrino Centro, with a delivery address in San Pedro (Nuevo León).
        Usuario Socio()
        {
            var datos = fixture.Servidor.Datos;
            var socio = fixture.Socio();
            // The row is added under the same Candado lock that the server's handlers hold while
            // reading tables, so a request running at the same time never walks the JArray while
            // it changes. The AddressId follows the "A{ProfileId}-{n}" pattern that
            // GuardarDireccion counts from, so an address added later from the app would get
            // number 2.
            lock (datos.Candado)
                ((JArray)datos.Tabla("direcciones")).Add(new JObject
                {
                    ["ProfileId"] = socio.ProfileId, ["AddressId"] = $"A{socio.ProfileId}-1", ["AddressNickName"] = "Casa", ["Address1"] = "Calle Azucenas",
                    ["BuildingNumber"] = "10", ["Colony"] = "Del Valle", ["City"] = "San Pedro Garza García", ["State"] = "Nuevo León", ["Country"] = "México", ["PostalCode"] = "66220",
                });
            return socio;
        }

        /// <summary>
        /// Single throws when the member has no order or more than one, so this both finds the
        /// order and asserts that exactly one checkout reached the server.
        /// </summary>
        JObject Pedido(Usuario socio) => fixture.Servidor.Datos.Tabla("pedidos").Cast<JObject>().Single(p => (long)p["ProfileId"] == socio.ProfileId);

        // Signs in and opens the Zapatilla Alessa (sizes 22-26, $899) from the search.
        static Phone Alessa(Usuario socio)
        {
            var phone = ServidorFixture.Entrar(socio.Email, socio.Password);
            phone.Type("searchEditText", "alessa");
            Assert.True(phone.Wait());
            // List positions are 1-based in these tests (the cart's third row is the gift after
            // two lines), so this opens the first search result.
            phone.Click("productoRecyclerView", 1);
            Assert.True(phone.Wait());
            Assert.IsType<ProductDetailsActivity>(phone.Activity);
            return phone;
        }

        // Adds sizes (spinner item = size position + 1) with their quantities, then opens the cart.
        static Phone Carrito(Usuario socio, params (int Talla, int Cantidad)[] lineas)
        {
            var phone = Alessa(socio);
            foreach (var (talla, cantidad) in lineas)
            {
                // Spinner item 4 gives size "24" and item 3 gives "23", so a Talla of 1 selects
                // item 2, size 22, and a Talla of 2 selects size 23.
                phone.Select("sizeSpinner", talla + 1);
                phone.Type("quantityEditText", cantidad.ToString());
                phone.Click("addToCartButton");
                // Waiting after each add keeps the lines in the order given, which later checks by
                // position rely on.
                Assert.True(phone.Wait());
            }
            phone.Click("cartButton");
            Assert.True(phone.Wait());
            Assert.IsType<CartListActivity>(phone.Activity);
            return phone;
        }

        [Fact]
        public void ElDetallePideTallaMuestraExistenciasYAgregaDosTallas()
        {
            var socio = Socio();
            var phone = Alessa(socio);
            ProductoFavorito favorito = null;
            EventHandler cambio = (sender, e) => favorito = (ProductoFavorito)sender;

            Assert.Equal("Zapatilla Alessa", Texto(phone, "nameTextView"));
            Assert.Equal($"{899.0:C}", Texto(phone, "priceTextView"));
            Assert.Equal("https://images.garrino.example/images/158642_2.jpg", ((ImageView)((LinearLayout)phone.Find("imagesLinearLayout")).GetChildAt(1)).ImageSource);
            // No size is chosen yet, so the click must give only a toast and add nothing.
            phone.Click("addToCartButton");
            Assert.Contains("toast: Elige una talla.", phone.Events());

            phone.Select("sizeSpinner", 4);
            // Choosing a size loads that size's stock, hence the Wait before the stock texts are
            // read.
            Assert.True(phone.Wait());
            Assert.Equal("En tu tienda (Garrino Centro): 2", Texto(phone, "branchStockTextView"));
            Assert.Equal("Garrino Centro: 2\nGarrino Valle: 1\nGarrino Mercantil Apodaca: 0\nGarrino Saltillo: 5", Texto(phone, "storesStockTextView"));

            // CambioFavorito is a static, app-wide event, so the handler is taken off in finally.
            // Otherwise it would stay attached and change the handler count that
            // CambiarDePestanaNoAcumulaManejadores measures.
            ProductDetailsActivity.CambioFavorito += cambio;
            try { phone.Click("favoriteCheckBox"); }
            finally { ProductDetailsActivity.CambioFavorito -= cambio; }
            Assert.True(favorito.Favorito);
            Assert.Equal(158642, favorito.Id);

            phone.Type("quantityEditText", "2");
            phone.Click("addToCartButton");
            Assert.True(phone.Wait());
            phone.Select("sizeSpinner", 3);
            phone.Type("quantityEditText", "1");
            phone.Click("addToCartButton");
            Assert.True(phone.Wait());

            // The badge counts pairs, not lines: 2 of size 24 plus 1 of size 23 gives 3.
            Assert.Equal("3", Texto(phone, "cartTextView"));
            var lineas = CartController.GetLocalData().Productos;
            // Lines keep the order in which they were added, and their quantities are longs.
            Assert.Equal(new[] { ("24", 2L), ("23", 1L) }, lineas.Select(l => (l.Size, l.Quantity)));
        }

        [Fact]
        public void ElCarritoCambiaCantidadesQuitaLineasYAplicaCupones()
        {
            var socio = Socio();
            // One pair each of sizes 22 and 23, with the first-purchase gift joining as a third
            // line.
            var phone = Carrito(socio, (1, 1), (2, 1));

            // A first purchase brings the gift at no cost, and no failure is told.
            Assert.DoesNotContain("no se pudieron agregar", phone.Events());
            Assert.Equal("Crema limpiadora", Texto(phone, "titleTextView", 3));
            Assert.Equal($"{0.0:C}", Texto(phone, "priceTextView", 3));

            Hacer(phone, "click increaseButton 1");
            Assert.Equal("2", Texto(phone, "quantityTextView", 1));
            Hacer(phone, "click removeButton 2");
            Assert.Equal(2, CartController.GetLocalData().Productos.Count);
            Assert.Equal(3, CartController.GetLocalData().TotalProducts);
            Assert.Equal($"Total: {1798.0:C}", Texto(phone, "totalTextView"));

            phone.Type("couponEditText", "NOEXISTE");
            Hacer(phone, "click applyCouponButton");
            // The screen dump marks each dialog with "-- dialog", so the last piece is the dialog
            // now open; Ok closes it before the next coupon.
            Assert.Contains("El cupón NOEXISTE no existe.", phone.Screen().Split("-- dialog").Last());
            phone.Ok();

            // Typed in lower case, the code is shown upper case on the coupon row.
            phone.Type("couponEditText", "bienvenida10");
            Hacer(phone, "click applyCouponButton");
            Assert.Equal("BIENVENIDA10", Texto(phone, "couponTextView", 1));
            // The discount is a tenth of 1798, giving 179.8 and a total of 1798 − 179.8 = 1618.2.
            Assert.Equal($"Descuento: {179.8:C}", Texto(phone, "discountTextView"));
            Assert.Equal($"Total: {1618.2:C}", Texto(phone, "totalTextView"));

            Hacer(phone, "click removeCouponButton 1");
            Assert.Empty(CartController.Cupones);
            Assert.Equal($"Total: {1798.0:C}", Texto(phone, "totalTextView"));
        }

        [Fact]
        public void ComprarConEnvioADomicilioDejaElCarritoVacio()
        {
            var socio = Socio();
            // A single pair of size 23 at $899.
            var phone = Carrito(socio, (2, 1));
            // Checking out before choosing pickup or delivery is refused with a toast.
            Assert.Contains("toast: Elige cómo quieres recibir tu pedido.", Hacer(phone, "click checkoutButton"));

            Hacer(phone, "click deliveryRadioButton");
            Hacer(phone, "select carrierSpinner 2");
            Hacer(phone, "click insuranceCheckBox");
            // DHL: $199, insurance 2% of the goods.
            Assert.Equal($"Envío: {199.0:C}", Texto(phone, "shippingTextView"));
            // The insurance is 2% of the goods, 0.02 × 899 = 17.98, so the total is 899 + 199 +
            // 17.98 = 1115.98.
            Assert.Equal($"Seguro de envío: {17.98:C}", Texto(phone, "insuranceTextView"));
            Assert.Equal($"Total: {1115.98:C}", Texto(phone, "totalTextView"));

            Hacer(phone, "select paymentSpinner 2");
            Hacer(phone, "click checkoutButton");
            Assert.Contains("¡Gracias por tu compra!", phone.Screen().Split("-- dialog").Last());
            Assert.Equal(0, CartController.GetLocalData().TotalProducts);
            // Both carts must be empty: the app's local copy and the server's own record of the
            // member's cart.
            Assert.Empty(Carritos.De(fixture.Servidor.Datos, socio).Lineas);

            var pedido = Pedido(socio);
            Assert.Equal(("AddressShipping", "DHL", 199.0, 17.98, "Cash"), ((string)pedido["MetodoEnvio"], (string)pedido["Paqueteria"], (double)pedido["Envio"], (double)pedido["Seguro"], (string)pedido["MetodoPago"]));
            // Only one pair was added, so the second SKU is the first-purchase gift, which
            // checkout keeps in the order.
            Assert.Equal(new[] { "15864202", "59042701" }, pedido["Lineas"].Select(l => (string)l["Sku"]));
            Assert.NotNull(pedido["ReferenciaPago"]);

            phone.Click("doneButton");
            Assert.IsNotType<CartListActivity>(phone.Activity);
        }

        // An out-of-stock entry without a cart line id gets no request, yet the removal still replies.
        [Fact]
        public async System.Threading.Tasks.Task QuitarAgotadosSinIdDeLineaResponde()
        {
            var socio = Socio();
            // The line is put on the server before sign-in, so signing in loads it into the local
            // cart with its CommerceItemId.
            Carritos.Agregar(fixture.Servidor.Datos, socio, 158650, "15865002", 1);
            Entrar(socio.Email, socio.Password);
            string linea = CartController.GetLocalData().Productos.Single(l => l.Sku == "15865002").CommerceItemId;
            // The first entry names a real cart line; the second has only a ProductId and, as the
            // test's comment states, gets no request.
            CartController.ProductoAgotado = new() { new ProductoAgotado { CommerceItemId = linea }, new ProductoAgotado { ProductId = "158642" } };
            // The awaited Estado is the status the controller passed to its callback, so a Warning
            // here also proves the callback was called.
            Assert.Equal(RequestStatusEnum.Warning, (await Llamar(c => CartController.RemoveProductoAgotado((e, m) => c(e, m)))).Estado);
            Assert.DoesNotContain(CartController.GetLocalData().Productos, l => l.Sku == "15865002");
            CartController.ProductoAgotado = new() { new ProductoAgotado { ProductId = "158642" } };
            // With only the id-less entry left, the removal must still call back rather than leave
            // the await hanging.
            Assert.Equal(RequestStatusEnum.Warning, (await Llamar(c => CartController.RemoveProductoAgotado((e, m) => c(e, m)))).Estado);
        }

        [Fact]
        public void RecogerEnTiendaQuitaLoQueNoHayYCompra()
        {
            var socio = Socio();
            // Garrino Valle has one of size 22 and four of size 23.
            var phone = Carrito(socio, (1, 2), (2, 1));
            Hacer(phone, "click pickupRadioButton");
            Hacer(phone, "select storeSpinner 2");
            Assert.Equal("Garrino Mercantil Apodaca no entrega pedidos en tienda.", Texto(phone, "storeInfoTextView"));
            // A store that doesn't deliver cannot be used for pickup, so checkout stops with a
            // toast.
            Assert.Contains("toast: Elige una tienda donde recoger tu pedido.", Hacer(phone, "click checkoutButton"));

            Hacer(phone, "select storeSpinner 4");
            Assert.StartsWith("Garrino Valle\nCalzada del Valle 400", Texto(phone, "storeInfoTextView"));
            Hacer(phone, "click checkoutButton");
            // Two pairs of size 22 are asked for and Garrino Valle has one, so checkout stops and
            // lists that line as out of stock.
            Assert.Contains("Zapatilla Alessa, Talla 22", phone.Screen().Split("-- dialog").Last());
            Assert.Contains("toast: Productos agotados eliminados.", Hacer(phone, "ok"));
            // The whole size-22 line is removed, not cut down to the one pair in stock.
            Assert.DoesNotContain(CartController.GetLocalData().Productos, l => l.Size == "22");

            Hacer(phone, "click checkoutButton");
            Assert.Contains("¡Gracias por tu compra!", phone.Screen().Split("-- dialog").Last());
            var pedido = Pedido(socio);
            // Garrino Valle is stored as TiendaId 2, and pickup adds no shipping cost.
            Assert.Equal(("StorePickUp", 2L, 0.0), ((string)pedido["MetodoEnvio"], (long)pedido["TiendaId"], (double)pedido["Envio"]));
            Assert.Equal(new[] { "15864202", "59042701" }, pedido["Lineas"].Select(l => (string)l["Sku"]));
        }
    }
}
