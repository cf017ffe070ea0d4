/*
 * Checks that each Sincronizador bucket fills the local store that the matching controller's query
 * methods read, running the Sincronizar helper with a bucket number and a controller. Buckets here
 * are 1 products, 2 categories, 3 catalogs, 4 branches, 5 levels, 6 parameters, 7 parcel services
 * and 8 products by catalog; bucket 8 runs after bucket 2 so categories can be resolved. Several
 * tests call GenerarJSONDatabase and parse the exported file with System.Text.Json, so a malformed
 * export fails the test. The last two tests cover a local write that always fails, and a second
 * sync that takes only the server rows whose version was raised through Modificar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Garrino.Mobile.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // One Sincronizador run per bucket fills the local databases that the controllers read.
    [Collection("Servidor")]
    public class SincronizacionTests
    {
        readonly ServidorFixture fixture;

        public SincronizacionTests(ServidorFixture fixture) => this.fixture = fixture;

        // The documents a GenerarJSONDatabase wrote, read back as a strict JSON array.
        static JsonElement[] Exportado(Environment.SpecialFolder carpeta, string archivo) =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(carpeta), archivo))).RootElement.EnumerateArray().ToArray();

        [Fact]
        public async Task Productos()
        {
            await Sincronizar(1, ProductController.Sincronizar);

            var producto = ProductController.GetLocalDataForId(158642);
            Assert.Equal("Zapatilla Alessa", producto.Nombre);
            Assert.Equal("NORMAL", producto.Calce);
            Assert.Equal(new[] { "22", "23", "24", "25", "26" }, producto.Tallas);
            // SKU 15864203 maps to size 24 in the product's size list.
            Assert.Equal("24", ProductController.GetTallaProducto(158642, "15864203"));
            var ofertas = ProductController.GetProductosOferta().DivideByPipeList();
            Assert.Contains("158650", ofertas);
            Assert.DoesNotContain("158642", ofertas);
            // GetProductosId leaves 158710 out of its result even though 158710 is in the pipe
            // list.
            Assert.DoesNotContain(ProductController.GetProductosId("158642|158710"), p => p.Id == 158710);
            Assert.Contains(await ProductController.GetAllLocalData(), p => p.Id == 158642);
        }

        [Fact]
        public async Task Categorias()
        {
            await Sincronizar(2, CategoryController.Sincronizar);

            var principales = CategoryController.GetCategoriasPrincipales().Select(c => c.Id).ToList();
            // Only ids under 700 are compared, so main categories with higher ids don't affect the
            // check; 105 must not appear at all.
            Assert.Equal(new long[] { 101, 102, 103, 104, 401, 601 }, principales.Where(id => id < 700));
            Assert.DoesNotContain(105, principales);
            Assert.Equal(new[] { "Zapatos", "Botas", "Ver todo Dama" }, CategoryController.GetCategoriaPorCategoria("1011|1012|99101").Select(c => c.Nombre));
            // Spaces are stripped because this joined list may contain them (compare the " | "
            // separator in ProductosPorCatalogo).
            Assert.Equal("158642|158650|158710|158671|158688|158699|158703", CategoryController.GetTodosProductosPorCategoria(101).Replace(" ", ""));
            Assert.Equal("158642|158650|158710", CategoryController.GetTodosProductosPorCategoria(10111));

            // A category document without dates still lists.
            await MerchierController.InicializarCatalogo();
            new Couchbase.Lite.Database("merchier").Save(new Couchbase.Lite.MutableDocument().SetString("displayName", "Dama"));
            Assert.Contains(await MerchierController.GetAllLocalData(), m => m.DisplayName == "Dama");
        }

        [Fact]
        public async Task Catalogos()
        {
            await Sincronizar(3, CatalagoCBController.Sincronizar);

            var catalogos = CatalagoCBController.GetAllLocalData();
            Assert.Equal(new long[] { 1, 2, 3 }, catalogos.Select(c => c.CatalogId));
            // Url is the gateway address with /gw/ replaced by the catalog file path.
            Assert.Equal(fixture.Servidor.Gateway.Replace("/gw/", "/media/catalogos/1.pdf"), catalogos[0].Url);
            CatalagoCBController.GenerarJSONDatabase();
            // This export lands under LocalApplicationData; other controllers write to Personal or
            // MyDocuments, as the calls below show.
            Assert.NotEmpty(Exportado(Environment.SpecialFolder.LocalApplicationData, "catalogo1.json"));
        }

        [Fact]
        public async Task Tiendas()
        {
            await Sincronizar(4, BranchController.Sincronizar);

            var tiendas = BranchController.GetAllLocalData().Select(t => t.Id).ToList();
            // Assert.Subset requires every local branch id to lie in 1–4.
            Assert.Subset(tiendas.ToHashSet(), new HashSet<long> { 1, 2, 3, 4 });
            Assert.DoesNotContain(5, tiendas);
            var centro = BranchController.GetLocalDataForNombre("Garrino Centro");
            Assert.True(centro.RecolectarTienda);
            Assert.Contains("Monterrey, Nuevo León", centro.Direccion);
            Assert.True(BranchController.GetLocalDataForId(3).IsMercantilPrice);
        }

        [Fact]
        public async Task Niveles()
        {
            await Sincronizar(5, NivelController.Sincronizar);

            Assert.Equal(new[] { 5, 7, 10, 12 }, NivelController.GetAllLocalData().Select(n => (int)n.Porcentaje));
            // GetNivelSiguiente(7) gives the level after the 7 % one, whose minimum is 15000.
            Assert.Equal(15000, NivelController.GetNivelSiguiente(7).Minimo);
        }

        [Fact]
        public async Task Parametros()
        {
            await Sincronizar(6, ParametroController.Sincronizar);

            Assert.Equal("5, 10, 15, 20", ParametroController.GetParametroValor("PreciosClientes"));
            Assert.Equal(590427, CartController.GetProductosPrimeraCompra().Single().ProductoId);
            ParametroController.GenerarJSONDatabase();
            Assert.NotEmpty(Exportado(Environment.SpecialFolder.Personal, "parametro1.json"));
        }

        [Fact]
        public async Task Paqueterias()
        {
            await Sincronizar(7, PaqueteriaRastreoController.Sincronizar);

            Assert.Equal("rastreo", PaqueteriaRastreoController.GetPaqueteriaPorNombre("estafeta").Tipo);
            // The tracking link keeps a {numeroGuia} placeholder.
            Assert.Contains("{numeroGuia}", PaqueteriaRastreoController.GetPaqueteriaPorNombre("DHL").Enlace);
            PaqueteriaRastreoController.GenerarJSONDatabase();
            Assert.NotEmpty(Exportado(Environment.SpecialFolder.LocalApplicationData, "paqueteria1.json"));
        }

        [Fact]
        public async Task ProductosPorCatalogo()
        {
            // Categories are synced first so GetCategoriaProducto can resolve 158642 to
            // Zapatillas.
            await Sincronizar(2, CategoryController.Sincronizar);
            await Sincronizar(8, CatalogController.Sincronizar);

            // Ids are sorted so the stored order does not matter.
            Assert.Equal(new long[] { 1, 2, 3 }, CatalogController.GetAllLocalData().Select(c => c.Id.Value).OrderBy(id => id));
            // Ids come back joined with " | ", spaces included.
            Assert.Equal("158642 | 158650", CatalogController.GetProductosPorCatalagoPagina(1, 10));
            Assert.Equal("Zapatillas", CatalogController.GetCategoriaProducto(158642).Single().Nombre);
            CatalogController.GenerarJSONDatabase();
            Assert.NotEmpty(Exportado(Environment.SpecialFolder.MyDocuments, "productoporcatalogo1.json"));
        }

        [Fact]
        public void UnRegistroQueNoSePuedeGuardarFallaSinCiclarse()
        {
            // A folder where the file of the bucketRegistro database goes: every write fails, as with a locked database.
            string archivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "couchbase", "bucketRegistro.json");
            // An existing file is moved aside and restored afterwards so the local database
            // survives the test.
            bool habia = File.Exists(archivo);
            if (habia)
                File.Move(archivo, archivo + ".bak");
            Directory.CreateDirectory(archivo);
            try
            {
                // The save must end in an exception rather than retrying endlessly.
                Assert.ThrowsAny<Exception>(() => BucketRegistroController.Save(new BucketRegistroController { BucketId = 1, RegistroId = "158650" }));
            }
            finally
            {
                Directory.Delete(archivo);
                if (habia)
                    File.Move(archivo + ".bak", archivo);
            }
        }

        [Fact]
        public async Task LaSegundaVueltaTraeSoloLoQueCambio()
        {
            await Sincronizar(6, ParametroController.Sincronizar);
            var tabla = (JArray)fixture.Servidor.Datos.Tabla("parametros");
            // CerrarSesion is edited without Modificar, so its version stays the same.
            var sinVersion = (JObject)tabla.First(p => (string)p["Id"] == "CerrarSesion");
            string cerrarSesion = (string)sinVersion["Valor"];
            lock (fixture.Servidor.Datos.Candado)
                sinVersion["Valor"] = "Cambio que no subió de versión";
            // SinConexion goes through Modificar and so counts as changed.
            fixture.Servidor.Datos.Modificar(6, "SinConexion", p => p["Valor"] = "Sin red por ahora.");
            try
            {
                await Sincronizar(6, ParametroController.Sincronizar);

                Assert.Equal("Sin red por ahora.", ParametroController.GetParametroValor("SinConexion"));
                // The unversioned edit never arrives, so the local value is still the original.
                Assert.Equal(cerrarSesion, ParametroController.GetParametroValor("CerrarSesion"));
            }
            finally
            {
                // Only the direct edit is undone; SinConexion keeps its new value.
                lock (fixture.Servidor.Datos.Candado)
                    sinVersion["Valor"] = cerrarSesion;
            }
        }
    }
}
