/*
 * Drives the products tab of the simulated phone with scripted taps and typing, then reads titles,
 * prices and badges back from the screen. Each test signs a fixture member in with Entrar and
 * moves around with Hacer command strings, whose trailing numbers pick a row or view by 1-based
 * position. Server data lives in the shared Datos tables. Tests that change it go through
 * Datos.Modificar with a bucket number so the next sync carries the change, and they undo it in
 * finally because every class in the Servidor collection shares one server. Productos reads only
 * the rows the RecyclerView currently holds as child views, so it returns what is laid out, not
 * every product.
 */
using System;
using System.Linq;
using System.Text;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Models;
using Garrino.Mobile.Server;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // The products tab (ProductListFragment, its dialogs, ProductFiltersActivity, ProductListActivity) on the Device.
    [Collection("Servidor")]
    public class ProductosTests
    {
        readonly ServidorFixture fixture;

        public ProductosTests(ServidorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Shortcut to the in-process server's tables; edits here are seen by every test in the
        /// collection.
        /// </summary>
        Datos Datos => fixture.Servidor.Datos;

        static Phone Entrar(Usuario socio)
        {
            // Signs in through the launcher and fails the test at once if the phone did not reach
            // NavigationActivity, so later steps never run on the launcher screen.
            var phone = ServidorFixture.Entrar(socio.Email, socio.Password);
            Assert.IsType<NavigationActivity>(phone.Activity);
            return phone;
        }

        /// <summary>
        /// Positions run from 1 to ChildCount, the rows attached to the RecyclerView, because Texto
        /// takes 1-based indexes; titles come back in row order.
        /// </summary>
        static string[] Productos(Phone phone) =>
            Enumerable.Range(1, ((RecyclerView)phone.Find("productoRecyclerView")).ChildCount).Select(i => Texto(phone, "titleTextView", i)).ToArray();

        /// <summary>
        /// Expected prices use the current culture's currency format ("C"), and the comparisons
        /// against priceTextView rely on that same formatting.
        /// </summary>
        static string Precio(double precio) => precio.ToString("C");

        // Dama › Zapatos › Zapatillas: an empty-children category opens its products.
        static Phone Zapatillas(Usuario socio)
        {
            var phone = Entrar(socio);
            // The first category image and then the first row twice reach the three-level path
            // asserted as Dama › Zapatos › Zapatillas.
            Hacer(phone, "click categoryImageView 1", "click recyclerView 1", "click recyclerView 1");
            return phone;
        }

        /// <summary>
        /// Walks category depths, "99" entries and see-all, while category 10212 has 10211 as a
        /// fixed child for the length of the test.
        /// </summary>
        [Fact]
        public void CategoriasVerTodoYOfertas()
        {
            // Casual gets children: at depth three a category with children opens all their products.
            Datos.Modificar(2, "10212", c => c["FixedChildCategories"] = "10211");
            try
            {
                var phone = Zapatillas(fixture.Socio());
                Assert.Equal("Dama › Zapatos › Zapatillas", Texto(phone, "sectionProductoTextView"));
                Assert.Equal(new[] { "Zapatilla Bianca", "Zapatilla Alessa" }, Productos(phone));

                // A "99" entry: the offers under its parent.
                Hacer(phone, "back", "back", "click recyclerView 3");
                Assert.Equal("Dama › Ver todo Dama", Texto(phone, "sectionProductoTextView"));
                Assert.Equal(new[] { "Botín Fabiola", "Flat Dalia", "Zapatilla Bianca" }, Productos(phone));

                Hacer(phone, "back", "click seeAllButton");
                // See-all from Dama counts 6 results, the same six products that OrdenarPorPrecio
                // sorts.
                Assert.Equal("6 resultados", Texto(phone, "resultsTextView"));

                Hacer(phone, "back", "back", "click categoryImageView 2", "click recyclerView 1", "click recyclerView 2");
                Assert.Equal(new[] { "Derby Hugo", "Oxford Gael" }, Productos(phone));

                Hacer(phone, "back", "back", "back", "click categoryImageView 6", "click recyclerView 1");
                Assert.Equal(new[] { "Bolsa Mara", "Escolar Karla", "Derby Hugo", "Botín Fabiola", "Flat Dalia", "Zapatilla Bianca" }, Productos(phone));
            }
            finally
            {
                // The reset goes through Modificar rather than a plain assignment, so it reaches
                // the local data on the next sync as well.
                Datos.Modificar(2, "10212", c => c["FixedChildCategories"] = "");
            }
        }

        /// <summary>
        /// Checks that only the leading "99" is taken off an entry id: entry 999013 must lead to
        /// category 9013.
        /// </summary>
        [Fact]
        public void VerTodoDeUnaCategoriaQueEmpiezaConNueve()
        {
            // Dama gets a "99" entry for 9013, a category whose own id begins with 9.
            lock (Datos.Candado)
                foreach (var c in new[] {
                    new JObject { ["Id"] = 9013, ["DisplayName"] = "Sandalias", ["ParentCategory"] = "101", ["Order"] = 8, ["Active"] = true, ["FixedChildCategories"] = "10112", ["FixedChildProducts"] = "" },
                    new JObject { ["Id"] = 999013, ["DisplayName"] = "Ver todo Sandalias", ["ParentCategory"] = "101", ["Order"] = 10, ["Active"] = true, ["FixedChildCategories"] = "", ["FixedChildProducts"] = "" } })
                    ((JArray)Datos.Tabla("categorias")).Add(c);
            // The new rows were added straight to the table, so these no-op edits are what make
            // the next category sync carry them.
            Datos.Modificar(2, "9013", c => { });
            Datos.Modificar(2, "999013", c => { });
            // 999013 becomes Dama's fourth child entry.
            Datos.Modificar(2, "101", c => c["FixedChildCategories"] = "1011|1012|99101|999013");
            try
            {
                var phone = Entrar(fixture.Socio());
                Hacer(phone, "click categoryImageView 1");
                // The fourth image is looked up by 9013, which is the entry id with its leading 99
                // removed.
                Assert.Contains("/app/9013.jpg?", ((ImageView)phone.Find("categoryImageView", 4)).ImageSource);
                Hacer(phone, "click recyclerView 4");
                Assert.Equal("Dama › Ver todo Sandalias", Texto(phone, "sectionProductoTextView"));
                // 9013's fixed child 10112 supplies the single product.
                Assert.Equal(new[] { "Flat Dalia" }, Productos(phone));
            }
            finally
            {
                // Only Dama's child list is reset; the two added categories stay in the table but
                // can no longer be reached from it.
                Datos.Modificar(2, "101", c => c["FixedChildCategories"] = "1011|1012|99101");
            }
        }

        [Fact]
        public void BuscarConLaTeclaDeBusqueda()
        {
            var phone = Entrar(fixture.Socio());
            Hacer(phone, "type searchEditText negro");
            // The six matches span several sections, so the search is not limited to one category.
            Assert.Equal(new[] { "Escolar Leo", "Escolar Karla", "Escolar Julia", "Oxford Gael", "Botín Fabiola", "Zapatilla Alessa" }, Productos(phone));
        }

        [Fact]
        public void BuscarPorPaginaDeCatalogo()
        {
            var phone = Entrar(fixture.Socio());
            // Accepting the empty dialog shows both validation errors together, so neither check
            // stops the other.
            var visto = Hacer(phone, "click catalogSearchButton", "click okImageView");
            Assert.Contains("error \"Selecciona un catálogo.\"", visto);
            Assert.Contains("error \"Escribe una página válida.\"", visto);

            // Catalog 1, page 10 holds products 158642 and 158650, the pair that
            // GetProductosPorCatalagoPagina(1, 10) returns in SincronizacionTests.
            Hacer(phone, "select catalogAutoComplete 1", "type pageEditText 10", "click okImageView");
            // A valid request closes the dialog.
            Assert.Null(phone.Dialog);
            Assert.Equal("Pag. 10 DAMA OTOÑO INVIERNO 2024", Texto(phone, "sectionProductoTextView"));
            Assert.Equal(new[] { "Zapatilla Bianca", "Zapatilla Alessa" }, Productos(phone));
        }

        [Fact]
        public void OrdenarPorPrecio()
        {
            var phone = Entrar(fixture.Socio());
            // Sorts Dama's see-all list by price, lowest first.
            Hacer(phone, "click categoryImageView 1", "click seeAllButton", "click reorderButton", "click priceLowToHighRadioButton", "click okImageView");
            Assert.Equal(new[] { "Flat Dalia", "Flat Carina", "Zapatilla Bianca", "Botín Fabiola", "Zapatilla Alessa", "Botín Elena" }, Productos(phone));
        }

        [Fact]
        public void FiltrarConLimitesIncluidosYRegresar()
        {
            var phone = Entrar(fixture.Socio());
            Hacer(phone, "click categoryImageView 1", "click seeAllButton", "click filterButton");
            var colores = (RecyclerView)phone.Find("colorsRecyclerView");
            // The colour checkboxes come in alphabetical order, so position 3 below is NEGRO.
            Assert.Equal(new[] { "AZUL MARINO", "CAFÉ", "NEGRO", "NUDE", "ROJO" }, Enumerable.Range(0, colores.ChildCount).Select(i => ((CheckBox)colores.GetChildAt(i)).Text));

            // Ticking one colour and applying makes the button count one active filter.
            Hacer(phone, "click colorsRecyclerView 3", "click applyButton");
            Assert.Equal("Filtros (1)", Texto(phone, "filterButton"));
            Assert.Equal(new[] { "Botín Fabiola", "Zapatilla Alessa" }, Productos(phone));

            // Both typed prices are included.
            Hacer(phone, "click filterButton", "click clearButton", "type priceFromEditText 759", "type priceToEditText 899", "click applyButton");
            // 759 is the price of the first Zapatillas row (see PreciosParaClientes), so an
            // inclusive lower bound keeps that product.
            Assert.Equal(new[] { "Botín Fabiola", "Zapatilla Bianca", "Zapatilla Alessa" }, Productos(phone));

            // Only the lower bound is retyped, and the upper bound 899 remains from the previous
            // apply, so 900 > 899 fails validation on the upper field.
            Hacer(phone, "click filterButton", "type priceFromEditText 900", "click applyButton");
            Assert.Equal("Debe ser mayor o igual al precio desde.", ((EditText)phone.Find("priceToEditText")).Error);
            // Leaving the dialog keeps the last applied filter and its three results.
            Hacer(phone, "back");
            Assert.Equal(3, Productos(phone).Length);
        }

        [Fact]
        public void PreciosParaClientes()
        {
            var phone = Zapatillas(fixture.Socio());
            // Option 2 of the increment list, read against the PreciosClientes parameter "5, 10,
            // 15, 20", is 10 %: 759 × 1.10 = 834.9, shown as 835.
            Hacer(phone, "click pricesCheckBox", "click increaseRadioButton", "select incrementAutoComplete 2", "click okImageView");
            Assert.False(((CheckBox)phone.Find("pricesCheckBox")).Checked);
            Assert.Equal(Precio(835), Texto(phone, "priceTextView", 1));
            Assert.Equal(Precio(989), Texto(phone, "priceTextView", 2));

            // Choosing decrease brings back the base price 759 and leaves the checkbox ticked.
            Hacer(phone, "click pricesCheckBox", "click decreaseRadioButton", "click okImageView");
            Assert.True(((CheckBox)phone.Find("pricesCheckBox")).Checked);
            Assert.Equal(Precio(759), Texto(phone, "priceTextView", 1));
        }

        /// <summary>
        /// The expected values are not the plain product: 1099 × 1.1 = 1208.9 is expected as 1199,
        /// and 1549 × 1.05 = 1626.45 as 1629, so AdjustedCurrentPrice applies further rounding
        /// after the adjustment.
        /// </summary>
        [Theory]
        [InlineData(549, 1.0, 549)]
        [InlineData(1099, 1.1, 1199)]
        [InlineData(1549, 1.05, 1629)]
        public async System.Threading.Tasks.Task AjusteYRedondeoDelPrecio(double precio, double ajuste, double mostrado)
        {
            // Branches are synced and a session is opened first, so local branch and session data
            // exist when the preferences are read and the price is computed.
            await Sincronizar(4, BranchController.Sincronizar);
            SessionController.SignOut();
            var socio = fixture.Socio();
            await Llamar(cb => SessionController.SignInWithCredentials(socio.Email, socio.Password, "fcm", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            var preferencias = UserPreferencesController.GetLocalData();
            preferencias.PriceAdjustment = ajuste;
            preferencias.SaveLocal();

            // PrecioOferta is 100 below PrecioRegular, and the expected values follow the offer
            // price.
            Assert.Equal(mostrado, new ProductController { PrecioRegular = precio + 100, PrecioOferta = precio }.AdjustedCurrentPrice);
        }

        [Fact]
        public void CuadriculaOLista()
        {
            var phone = Zapatillas(fixture.Socio());
            // In grid mode each row's layout stacks vertically; the toggle sets the grid to one
            // span and turns the rows horizontal.
            Assert.Equal(Orientation.Vertical, ((LinearLayout)phone.Find("productoRecyclerView", 1)).Orientation);
            Hacer(phone, "click gridListToggleButton");
            Assert.Equal(1, ((GridLayoutManager)((RecyclerView)phone.Find("productoRecyclerView")).GetLayoutManager()).SpanCount);
            Assert.Equal(Orientation.Horizontal, ((LinearLayout)phone.Find("productoRecyclerView", 1)).Orientation);
        }

        [Fact]
        public void CambiarDeTiendaConYSinCarrito()
        {
            var socio = fixture.Socio();
            // One line in the server cart makes a store change ask for confirmation.
            Carritos.Agregar(Datos, socio, 158642, "15864201", 1);
            var phone = Zapatillas(socio);

            // Cancelling keeps both the current store name and the cart line.
            Hacer(phone, "select storeProductoAutoComplete 2", "cancel");
            Assert.Equal("Garrino Centro", Texto(phone, "storeProductoAutoComplete"));
            Assert.Single(Carritos.De(Datos, socio).Lineas);

            var visto = Hacer(phone, "select storeProductoAutoComplete 2");
            Assert.Contains("Al cambiar de tienda se vaciará tu carrito.", visto);
            Hacer(phone, "ok");
            Assert.Empty(Carritos.De(Datos, socio).Lineas);
            // Option 2 set store id 3, so picker positions are not store ids; 640 is that store's
            // price for the first row.
            Assert.Equal(3, socio.DefaultStoreId);
            Assert.Equal(Precio(640), Texto(phone, "priceTextView", 1));

            // With the cart empty there is nothing to confirm.
            Hacer(phone, "back", "back", "back", "select storeAutoComplete 4");
            Assert.Null(phone.Dialog);
            // Option 4 of the home store picker gives id 2.
            Assert.Equal(2, socio.DefaultStoreId);
        }

        /// <summary>
        /// Returns the Skus of the member's favorites row, or an empty array when the member has no
        /// row.
        /// </summary>
        JArray Favoritos(Usuario socio) => (JArray)Datos.Tabla("favoritos").FirstOrDefault(f => (long)f["ProfileId"] == socio.ProfileId)?["Skus"] ?? new JArray();

        [Fact]
        public void FavoritoSiYNo()
        {
            var socio = fixture.Socio();
            var phone = Zapatillas(socio);
            // The server table records the SKU, while the local WishList holds 158650.
            Hacer(phone, "click favoriteCheckBox 1");
            Assert.Equal(new[] { "15865001" }, Favoritos(socio).Select(s => (string)s));
            Assert.Equal("158650", UserPreferencesController.GetLocalData().WishList);

            // A second tap removes the favorite from both, and WishList becomes an empty string.
            Hacer(phone, "click favoriteCheckBox 1");
            Assert.Empty(Favoritos(socio));
            Assert.Equal("", UserPreferencesController.GetLocalData().WishList);
        }

        [Fact]
        public void FavoritosDesdeElPerfil()
        {
            var socio = fixture.Socio();
            // The row is seeded before sign-in so the profile's favorites list reads it.
            lock (Datos.Candado)
                ((JArray)Datos.Tabla("favoritos")).Add(new JObject { ["ProfileId"] = socio.ProfileId, ["Skus"] = new JArray("26012102", "59041001") });
            var phone = Entrar(socio);
            Hacer(phone, "click profileTab", "click ver_favorito_button");
            Assert.IsType<ProductListActivity>(phone.Activity);
            Assert.Equal("Favoritos", Texto(phone, "sectionProductoTextView"));
            Assert.Equal(new[] { "Bolsa Mara", "Derby Hugo" }, Productos(phone));
        }

        [Fact]
        public void AvisoSinConexionYReintento()
        {
            // A sync left a record pending, and the sync server can't be reached now (a closed local port).
            var socio = fixture.Socio();
            // The current value is kept so it can be put back before the retry and again in
            // finally.
            string sincronizador = Environment.GetEnvironmentVariable("BITVISE_KEY4");
            Environment.SetEnvironmentVariable("BITVISE_KEY4", Convert.ToBase64String(Encoding.UTF8.GetBytes("http://127.0.0.1:1/sincronizador/")));
            try
            {
                BucketRegistroController.Save(new BucketRegistroController { BucketId = 1, RegistroId = "158642", BucketRegistroId = "1_158642" });
                // The product sync's counters as at a fresh start of the app.
                Sincronizador.BucketProductoInciado = false;
                Sincronizador.ProductosPendientes = Sincronizador.ProductosDescargados = 0;
                var phone = Entrar(socio);
                Assert.Equal(EstatusSincronizadorEnum.Desconexion, Sincronizador.EstatusSync);
                Assert.Equal("No pudimos sincronizar los productos. Reintentar", Texto(phone, "sinConexionSincronizadorTextView"));

                // The real address is restored before the tap so the retry can reach the server.
                Environment.SetEnvironmentVariable("BITVISE_KEY4", sincronizador);
                var visto = phone.Run("click sinConexionSincronizadorTextView");
                Assert.Contains("cargandoSincronizadorLayout", visto);
                // Wait reports true once the retried sync has finished, after which the status is
                // Sincronizado.
                Assert.True(phone.Wait());
                Assert.Equal(EstatusSincronizadorEnum.Sincronizado, Sincronizador.EstatusSync);
                Assert.DoesNotContain("sincronizandoLayout", phone.Screen());
            }
            finally
            {
                // Restored here as well, so a failed assertion earlier does not leave the closed
                // port for later tests.
                Environment.SetEnvironmentVariable("BITVISE_KEY4", sincronizador);
            }
        }

        [Fact]
        public void InsigniasDeCarritoYNotificaciones()
        {
            var socio = fixture.Socio();
            // Two units of one SKU, so the expected badge "2" counts units rather than cart lines.
            Carritos.Agregar(Datos, socio, 158650, "15865002", 2);
            // The id is offset by ProfileId so each member gets a separate notification row, and
            // Leida false makes it count as unread.
            lock (Datos.Candado)
                ((JArray)Datos.Tabla("notificaciones")).Add(new JObject { ["NotificacionId"] = 900000 + socio.ProfileId, ["MembershipNumber"] = socio.MembershipNumber,
                    ["TipoNotificacionId"] = 2, ["Titulo"] = "Nuevo catálogo", ["Leida"] = false, ["FechaCreacion"] = "2024-09-01T10:00:00" });
            var phone = Entrar(socio);
            Assert.Equal("2", Texto(phone, "cartTextView"));
            Assert.Equal("1", Texto(phone, "notificationBadgeTextView"));
        }
    }
}
