/*
 * Keeps a local Couchbase Lite database named "catalog" and turns its documents into catalog
 * entries for the app. Sincronizar, InicializarCatalogo or InicializarSinSincronizar must run
 * first, because they set the static databaseManager that the query methods read. Calling one of
 * them again swaps in a new manager. Reads go through a query over all documents, and SetCatalogo
 * maps each result row to a CatalagoCBController. GetAllLocalData keeps only active entries, in
 * CatalogId order. GenerarJSONDatabase dumps the same documents to a JSON file in the app's local
 * data folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Sync;
using Couchbase.Lite.Query;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Models;
using Garrino.Mobile.Data;
using System.IO;
using Android.OS;
using Environment = System.Environment;
using static Android.Print.PrintAttributes;
using static Android.App.Notification;
using static Garrino.Mobile.CouchBase.DatabaseManager;
using Java.Util;
using Newtonsoft.Json;
using JsonObject = System.Collections.Generic.Dictionary<string, object>;

namespace Garrino.Mobile.Controllers
{
    public class CatalagoCBController : CatalogoCB
    {

        private static string nombreDB = "catalog";
        private static DatabaseManager databaseManager;

        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Opens the database, then gets bucket 3 from BucketController.GetBucket, which creates it
        /// with version 0 the first time, and hands it to Sincronizador.
        /// </summary>
        public static void Sincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            Bucket bucket = BucketController.GetBucket(3);
            Sincronizador.Sincronizar(bucket);
        }
        public static void GenerarJSONDatabase()
        {
            var collection = databaseManager.GetLocalDataBase();
            // Create a query to fetch all documents
            var query = QueryBuilder.Select(SelectResult.All())
            .From(DataSource.Database(collection));

            // Run the query.
            var result = query.Execute().AllResults();
            // Built by string concatenation; the last element's comma is trimmed before "]", e.g.
            // two documents give "[{...},{...}]"; an empty database writes "[]".
            string jsonarr = "[";
            if (result.Count > 0)
            {
                foreach (var data in result)
                {
                    DictionaryObject dictionaryObject = data.GetDictionary(nombreDB);

                    jsonarr = jsonarr + JsonConvert.SerializeObject(dictionaryObject) + ",";
                }

            }
            jsonarr=jsonarr.TrimEnd(',')+"]";
            // The file goes to the local application data folder, and WriteAllText replaces any
            // earlier export on each run.
            string jsonFileName = "catalogo1.json";
            string jsonPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    jsonFileName);

            System.IO.File.WriteAllText(jsonPath, jsonarr);
        }
        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }
        /// <summary>
        /// Unlike the other two initializers, this one does not call IniciarDataBase. It starts
        /// push-and-pull replication for DatabaseManager.User on a thread-pool task, and the
        /// returned Task completes when StartReplicationAsync does.
        /// </summary>
        public static Task InicializarCatalogo()
        {
            databaseManager = new DatabaseManager(nombreDB);
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new[] { DatabaseManager.User }, ReplicatorType.PushAndPull, false);
            });
        }
        public static void InicializarSinSincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        /// <summary>
        /// True when the query finds at least one document of any kind; catalogId and active are
        /// not checked.
        /// </summary>
        public static bool CatalogoCargado()
        {
            var collection = databaseManager.GetLocalDataBase();
            // Create a query to fetch all documents
            var query = QueryBuilder.Select(SelectResult.All())
            .From(DataSource.Database(collection));

            // Run the query.
            var result = query.Execute().AllResults();

            return result.Count > 0 ? true : false;

        }
        /// <summary>
        /// SelectDistinct drops duplicate rows, and rows that SetCatalogo rejects are left out.
        /// Inactive entries are then removed and the rest sorted by CatalogId. Example: documents
        /// with catalogId 5 (active), 0, 3 (inactive) and 2 (active) give [2, 5].
        /// </summary>
        public static List<CatalagoCBController> GetAllLocalData()
        {
            List<CatalagoCBController> lista = new List<CatalagoCBController>();
            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager?.GetLocalDataBase();
            // Create a query to fetch all documents
            var query = QueryBuilder.SelectDistinct(SelectResult.All())
            .From(DataSource.Database(collection));

            // Run the query.
            var result = query!=null?query.Execute().AllResults():null;

            if ((result?.Count ?? 0) > 0)
            {
                foreach (var data in result)
                {
                    var catalogo = SetCatalogo(data);
                    if (catalogo != null)
                    {
                        lista?.Add(catalogo);
                    }
                }
            }

            return lista == null ? null : lista.Where(p => p.Active).OrderBy(p => p.CatalogId).ToList();

        }
        private static CatalagoCBController SetCatalogo(Result result)
        {
            // SelectResult.All() puts each document's properties under a key equal to the database
            // name, so the dictionary is read with nombreDB; a row without it yields null.
            DictionaryObject dictionaryObject = result.GetDictionary(nombreDB);

            if (dictionaryObject != null)
            {
                // GetLong returns 0 for a missing property, so documents without a positive
                // catalogId are dropped here.
                if (dictionaryObject.GetLong("catalogId") > 0)
                {
                    // Url falls back to an empty string when it is null or empty. Media is built
                    // from Remote.Instance.ImagesAccess plus the id, so id 12 gives ImagesAccess
                    // followed by "app/cat_12.jpg".
                    var catalagoCBController = new CatalagoCBController
                    {
                        CatalogId = dictionaryObject.GetLong("catalogId"),
                        Active = dictionaryObject.GetBoolean("active"),
                        Url = String.IsNullOrEmpty(dictionaryObject.GetString("url")) ? string.Empty : dictionaryObject.GetString("url"),
                        Media = $"{Remote.Instance.ImagesAccess}app/cat_{dictionaryObject.GetLong("catalogId")}.jpg",
                        CatalogName = dictionaryObject.GetString("catalogName")

                    };
                    return catalagoCBController;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
