/*
 * Keeps a local Couchbase Lite database named "paqueterias" of carrier records and reads them back
 * as PaqueteriaRastreoController objects. Sincronizar, InicializarCatalogo or
 * InicializarSinSincronizar must run first to set the static databaseManager that the query
 * methods use. Sincronizar pairs this database with bucket 7. GetAllLocalData maps every query row
 * through SetPaqueteria, and GetPaqueteriaPorNombre searches that list by name.
 * GenerarJSONDatabase writes the documents to paqueteria1.json.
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
using static Garrino.Mobile.CouchBase.DatabaseManager;
using Java.Util;
using Newtonsoft.Json;


namespace Garrino.Mobile.Controllers
{
    public class PaqueteriaRastreoController : PaqueteriaRastreo
    {

        private static string nombreDB = "paqueterias";
        private static DatabaseManager databaseManager;

        // Delegado para invocar el callback al completar el proceso.
        public delegate void Callback(RequestStatusEnum requestStatus, String message);
        public static void Sincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            // BucketController.GetBucket reads bucket 7, or creates it with version 0, before it
            // is passed to Sincronizador.
            Bucket bucket = BucketController.GetBucket(7);
            Sincronizador.Sincronizar(bucket);
        }

        /// <summary>
        /// Same export as the catalog: a JSON array of the documents, written to paqueteria1.json.
        /// </summary>
        public static void GenerarJSONDatabase()
        {
            var collection = databaseManager.GetLocalDataBase();
            // Create a query to fetch all documents
            var query = QueryBuilder.Select(SelectResult.All())
            .From(DataSource.Database(collection));

            // Run the query.
            var result = query.Execute().AllResults();
            String jsonarr = "[";
            if (result.Count > 0)
            {
                foreach (var data in result)
                {
                    DictionaryObject dictionaryObject = data.GetDictionary(nombreDB);

                    jsonarr = jsonarr + JsonConvert.SerializeObject(dictionaryObject) + ",";
                }

            }
            jsonarr = jsonarr.TrimEnd(',') + "]";
            string jsonFileName = "paqueteria1.json";
            string jsonPath = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    jsonFileName);

            // Written to the local application data folder, replacing any earlier export on each
            // run.
            System.IO.File.WriteAllText(jsonPath, jsonarr);
        }
        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }
        /// <summary>
        /// Does not call IniciarDataBase. It starts push-and-pull replication for
        /// DatabaseManager.User on a thread-pool task, and the returned Task reports when that
        /// finishes.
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
        /// There is no Active filter and no sort, so items come back in query order; only rows
        /// without a dictionary are dropped.
        /// </summary>
        public static List<PaqueteriaRastreoController> GetAllLocalData()
        {
            var lista = new List<PaqueteriaRastreoController>();
            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager.GetLocalDataBase();
            // Create a query to fetch all documents
            var query = QueryBuilder.Select(SelectResult.All())
            .From(DataSource.Database(collection));

            // Run the query.
            var result = query.Execute().AllResults();

            if (result.Count > 0)
            {
                foreach (var data in result)
                {
                    var paqueteriaCatalogo = SetPaqueteria(data);
                    if (paqueteriaCatalogo != null)
                    {
                        lista.Add(paqueteriaCatalogo);
                    }
                }
            }

            return lista;

        }

        /// <summary>
        /// Case-insensitive match on Nombre; a stored carrier with a null name is skipped, and a null
        /// argument or any other failure returns null instead of throwing.
        /// </summary>
        public static PaqueteriaRastreoController GetPaqueteriaPorNombre(string nombre)
        {
            try
            {
                var paqueterias = GetAllLocalData();
                // Example: a stored Nombre "Express" matches the argument "EXPRESS". When several
                // carriers match, the first in query order is returned.
                return paqueterias.Where(p => p.Nombre?.ToLower() == nombre.ToLower()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return null;
            }

        }


        private static PaqueteriaRastreoController SetPaqueteria(Result result)
        {
            // SelectResult.All() puts the properties under the database name key. A missing Id
            // reads as 0, and missing strings read as null.
            DictionaryObject dictionaryObject = result.GetDictionary(nombreDB);

            if (dictionaryObject != null)
            {
                return new PaqueteriaRastreoController
                {
                    Id = dictionaryObject.GetLong("Id"),
                    Tipo = dictionaryObject.GetString("Tipo"),
                    Enlace = dictionaryObject.GetString("Enlace"),
                    Nombre = dictionaryObject.GetString("Nombre")
                };
            }

            return null;
        }
    }
}
