/*
 * Reads catalog-to-product data from a Couchbase Lite database named "producttocatalog", where
 * each document pairs a catalog id and name with a product, a category and a page. Sincronizar,
 * InicializarCatalogo or InicializarSinSincronizar must run first, because every query goes
 * through the static databaseManager they create. Query results are mapped to CatalogController
 * objects by SetCatalogo, or reduced to product ids or categories. A separate SQLite path through
 * Local.Instance stores catalogs by Id, filled with fixed demo entries by GetRemoteData.
 */
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;

using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Garrino.Utils;

namespace Garrino.Mobile.Controllers
{
    public class CatalogController : Catalog
    {
        /// <summary>
        /// Shared by all static methods and replaced each time an initializer runs; it is null
        /// until then.
        /// </summary>
        private static DatabaseManager databaseManager;
        /// <summary>
        /// Also the key under which SelectResult.All() nests each document in a result row, which
        /// is why rows are read with GetDictionary(nombreDB).
        /// </summary>
        private static string nombreDB = "producttocatalog";

        public static void DeleteAllLocalData()
        {
            // Read into a list before deleting, so each delete runs after the query has been read
            // in full.
            var todo = Local.Instance.Table<CatalogController>().ToList();
            todo.ForEach(item => { item.DeleteLocal(); });

        }
        public static void Sincronizar()
        {
            // Opens the local database, then syncs the bucket that BucketController returns for 8.
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            var bucket = BucketController.GetBucket(8);
            Sincronizador.Sincronizar(bucket);
        }
        public static void GenerarJSONDatabase()
        {
            // Dumps every document in the database as a JSON array to a file in the MyDocuments
            // folder.
            var database = databaseManager.GetLocalDataBase();

            var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(database));
            var results = query.Execute().AllResults();
            // Items are each followed by a comma, and the last one is trimmed before the closing
            // bracket; an empty database writes "[]".
            string resultJson = "[";
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    var dataBaseObject = result.GetDictionary(nombreDB);
                    resultJson = resultJson + JsonConvert.SerializeObject(dataBaseObject) + ",";
                }
            }
            resultJson = resultJson.TrimEnd(',') + "]";
            string fileName = "productoporcatalogo1.json";
            string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), fileName);
            // WriteAllText replaces any earlier dump of the same name.
            System.IO.File.WriteAllText(filePath, resultJson);


        }
        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }
        public static Task InicializarCatalogo()
        {
            databaseManager = new DatabaseManager(nombreDB);
            // Only pulls; the returned task completes when the replication call does.
            // IniciarDataBase is not called on this path.
            return Task.Run(async () => { await databaseManager.StartReplicationAsync(new[] { DatabaseManager.User }, ReplicatorType.Pull, false); });
        }
        public static void InicializarSinSincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        public static List<CatalogController> GetAllLocalData()
        {
            var listaCatalogos = new List<CatalogController>();
            var database = databaseManager.GetLocalDataBase();
            // Grouping by catalog id and name turns the many product documents of one catalog into
            // one row.
            var query = QueryBuilder.SelectDistinct(SelectResult.All())
                .From(DataSource.Database(database))
                .GroupBy(Expression.Property("catalogId"), Expression.Property("catalogName"));
            var results = query.Execute().AllResults();
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    // Rows that SetCatalogo rejects, with no document or a catalogId that is not
                    // positive, are left out.
                    var catalogo = SetCatalogo(result);
                    if (catalogo != null)
                    {
                        listaCatalogos.Add(catalogo);
                    }
                }
            }
            return listaCatalogos;
        }
        public static CatalogController GetCatalogoPorId(long id)
        {
            // Any exception, including a null databaseManager when no initializer has run, returns
            // null.
            try
            {
                var database = databaseManager.GetLocalDataBase();
                var query = QueryBuilder.Select(SelectResult.All())
                    .From(DataSource.Database(database))
                    .Where(Expression.Property("catalogId")
                    .EqualTo(Expression.Long(id)));
                var results = query.Execute().AllResults();
                if (results.Count > 0)
                {
                    // Only the first matching document is used, so its product, category and page
                    // fill the result.
                    return SetCatalogo(results[0]);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the product ids on one catalog page joined by " | ", such as "12 | 15", or an
        /// empty string when none match.
        /// </summary>
        public static string GetProductosPorCatalagoPagina(long catalogoId, int pagina)
        {
            var database = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.SelectDistinct(SelectResult.All())
                .From(DataSource.Database(database))
                .Where(Expression.Property("catalogId")
                .EqualTo(Expression.Long(catalogoId)).And(Expression.Property("page").EqualTo(Expression.Int(pagina))));
            var results = query.Execute().AllResults();
            string productosDerivados = string.Empty;
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    var producto = result.GetDictionary(nombreDB);
                    if (producto != null)
                    {
                        long productoId = producto.GetLong("productId");
                        // The first id is written alone and each later one is prefixed with the
                        // separator, so the string has no leading or trailing separator.
                        if (string.IsNullOrEmpty(productosDerivados))
                        {
                            productosDerivados = productoId.ToString();
                        }
                        else
                        {
                            productosDerivados = productosDerivados + " | " + productoId.ToString();
                        }
                    }
                }
            }
            return productosDerivados;

        }

        /// <summary>
        /// Collects the categories of every document for this product, so a category appearing in
        /// several documents is added more than once.
        /// </summary>
        public static List<CategoryController> GetCategoriaProducto(long productoId)
        {
            var database = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All())
                    .From(DataSource.Database(database))
                    .Where(Expression.Property("productId")
                    .EqualTo(Expression.Long(productoId)));
            var results = query.Execute().AllResults();
            string categoriasProducto = string.Empty;
            var listaCategorias = new List<CategoryController>();
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    var producto = result.GetDictionary(nombreDB);

                    // Skips documents whose categoryId reads as the literal string "null".
                    if (producto != null && producto.GetString("categoryId") != "null")
                    {
                        string categoriaId = producto.GetLong("categoryId").ToString();
                        if (!string.IsNullOrEmpty(categoriaId))
                        {
                            // Categories that CategoryController cannot find are skipped rather
                            // than added as null.
                            CategoryController categoria = CategoryController.GetCategiriaPorId(long.Parse(categoriaId));
                            if (categoria != null)
                            {
                                listaCategorias.Add(categoria);
                            }
                        }
                    }
                }
            }
            return listaCategorias;

        }
        public static CatalogController GetLocalDataForId(long id)
        {
            try
            {
                // Get throws when the key is absent, and the catch maps that to null.
                return Local.Instance.Get<CatalogController>(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void GetRemoteData(Callback callback)
        {
            // In demo mode, saves four fixed catalogs with ids 1 to 4. InsertOrReplace makes
            // repeated calls overwrite the same rows. Success is then reported through
            // DelayedResponse with 1000 as the delay.
            if (Remote.Instance.UseLocalDemo)
            {
                string imagenUrl = "https://catalogs.example/media";
                List<CatalogController> localCatalogs;
                localCatalogs = new List<CatalogController>
                {
                    new CatalogController { Id = 1, Imagen = imagenUrl + "/OI20_DAMA.jpg", Nombre = "DAMA OTOÑO INVIERNO 2020", Url = imagenUrl + "/OI20_DAMA.pdf" },
                    new CatalogController { Id = 2, Imagen = imagenUrl + "/OI20_CABALLERO.jpg", Nombre = "CABALLERO OTOÑO INVIERNO 2020", Url = imagenUrl + "/OI20_CABALLERO.pdf" },
                    new CatalogController { Id = 3, Imagen = imagenUrl + "/OI20_NINO.jpg", Nombre = "NIÑO OTOÑO INVIERNO 2020", Url = imagenUrl + "/OI20_NINO.pdf" },
                    new CatalogController { Id = 4, Imagen = imagenUrl + "/OI20_NINA.jpg", Nombre = "NIÑA OTOÑO INVIERNO 2020", Url = imagenUrl + "/OI20_NINA.pdf" }
                };
                localCatalogs.ForEach(item => { item.SaveLocal(); });

                Remote.Instance.DelayedResponse(() => { callback?.Invoke(RequestStatusEnum.Success, null); }, 1000);
            }
            else
            {
                // Outside demo mode nothing is fetched, and Error is reported right away.
                callback?.Invoke(RequestStatusEnum.Error, "Método no implementado.");
            }
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[CatalogController] Deleting id{0}…", this.Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[CatalogController] Deleted id{0}.", this.Id);
        }

        public void SaveLocal()
        {
            Console.WriteLine("[CatalogController] Saving id{0}…", this.Id);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[CatalogController] Saved id{0}.", this.Id);
        }
        /// <summary>
        /// Builds a catalog from one row's nested document; the id comes from catalogId, and page
        /// is stored as text.
        /// </summary>
        private static CatalogController SetCatalogo(Result result)
        {
            var catalogo = result.GetDictionary(nombreDB);
            if (catalogo != null)
            {
                var catalogoId = catalogo.GetLong("catalogId");
                if (catalogoId > 0)
                {
                    CatalogController catalago = new CatalogController()
                    {
                        Id = catalogo.GetLong("catalogId"),
                        ProductoId = catalogo.GetLong("productId"),
                        CategoriaId = catalogo.GetLong("categoryId"),
                        Nombre = catalogo.GetString("catalogName"),
                        Pagina = catalogo.GetInt("page").ToString(),

                    };
                    return catalago;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Reports the status of a request and an optional message; the demo path passes null on
        /// success.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

    }
}
