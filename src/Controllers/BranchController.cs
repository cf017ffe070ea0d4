/*
 * Serves the store catalogue from a Couchbase Lite database named "store" and asks the remote API
 * which stores offer pickup. A static DatabaseManager is shared by the query methods, so
 * Sincronizar, InicializarCatalogo or InicializarSinSincronizar must run before them; until then
 * GetAllLocalData returns an empty list and the id and name lookups return null. Every query
 * selects whole documents, reads each one under the "store" key and maps it to a BranchController
 * through SetBranch. Pickup stores are fetched by POST and then either searched for one name or
 * cached in the static TiendasPickUp list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using SQLite;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;

namespace Garrino.Mobile.Controllers
{
    public class BranchController : Branch
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Carries whether the requested store appeared in the pickup list, alongside the request
        /// status and message.
        /// </summary>
        public delegate void CallbackTiendaPickUp(bool tiendaPickUp, RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Shared by every query method and replaced each time an initialiser runs; it stays null
        /// until the first initialiser does.
        /// </summary>
        private static DatabaseManager databaseManager;
        /// <summary>
        /// Serves both as the database name and as the key under which SelectResult.All exposes
        /// each document, which SetBranch and GenerarJSONDatabase read.
        /// </summary>
        private static string nombreDB = "store";

        /// <summary>
        /// Null until GetAndSaveTiendasPickUp first runs. That method resets it to an empty list
        /// before its request, so readers see an empty list while the request is pending.
        /// </summary>
        public static List<string> TiendasPickUp { get; set; }

        class StoriesResponse
        {
            public List<Stories> Stories { get; set; }
        }

        class Stories
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Opens the local database first and only then hands the bucket that BucketController
        /// returns for 4 to Sincronizador, so syncing works on an opened database.
        /// </summary>
        public static void Sincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            Bucket bucket = BucketController.GetBucket(4);
            Sincronizador.Sincronizar(bucket);
        }

        /// <summary>
        /// Writes every document as a JSON array to tienda1.json in the Personal folder,
        /// overwriting any earlier file. With no documents the output is "[]", because nothing is
        /// appended before the closing bracket.
        /// </summary>
        public static void GenerarJSONDatabase()
        {
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            var results = query.Execute().AllResults();
            // Builds a JSON array by concatenation. The comma after the last element is trimmed,
            // for example "[{...},{...}]".
            String jsonCatalogo = "[";
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    var docDict = result.GetDictionary(nombreDB);
                    jsonCatalogo += JsonConvert.SerializeObject(docDict) + ",";
                }
            }
            
            jsonCatalogo = jsonCatalogo.TrimEnd(',') + "]";


            string TextFileName = "tienda1.json";
            string TextFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), TextFileName);
            System.IO.File.WriteAllText(TextFilePath, jsonCatalogo);
        }

        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }

        /// <summary>
        /// Only the manager is created here. A pull replication for DatabaseManager.User is awaited
        /// on a thread-pool task, and the returned Task finishes when StartReplicationAsync does.
        /// </summary>
        public static System.Threading.Tasks.Task InicializarCatalogo()
        {
            databaseManager = new DatabaseManager(nombreDB);

            return System.Threading.Tasks.Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new string[] { DatabaseManager.User }, ReplicatorType.Pull, false);
            });
        }
        public static void InicializarSinSincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        /// <summary>
        /// Returns true once the database holds at least one document; like GetDatabase, it needs
        /// an initialiser to have run first.
        /// </summary>
        public static bool CatalogoCargado()
        {
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            var results = query.Execute().AllResults();
            return results.Count > 0;
        }

        /// <summary>
        /// Results without a dictionary under the store key map to null in SetBranch and are
        /// skipped.
        /// </summary>
        public static List<BranchController> GetAllLocalData()
        {
            List<BranchController> locations = new List<BranchController>();
            if (databaseManager == null)
            {
                return locations;
            }

            Database db = databaseManager?.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            var results = query?.Execute().AllResults();

            if (results?.Count > 0)
            {
                foreach (var result in results)
                {
                    var branch = SetBranch(result);
                    if (branch != null)
                    {
                        locations.Add(branch);
                    }
                }
            }
            // Inactive stores are mapped and then dropped. Ordering by Nombre meets no null, since
            // SetBranch turns a missing name into empty text.
            return locations?.Where(p => p.Activo).OrderBy(p => p.Nombre).ToList();
        }

        /// <summary>
        /// Matches the document's locationId property and maps only the first hit. No match and any
        /// exception, including an uninitialised manager, both give null.
        /// </summary>
        public static BranchController GetLocalDataForId(long id)
        { 
            try
            {
                Database db = databaseManager.GetLocalDataBase();
                IWhere query = QueryBuilder
                    .Select(SelectResult.All())
                    .From(DataSource.Database(db))
                    .Where(Expression.Property("locationId").EqualTo(Expression.Long(id)));
                var results = query.Execute().AllResults();
                if (results.Count > 0)
                {
                    return SetBranch(results[0]);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the same lookup, keyed on the exact name property instead of locationId.
        /// </summary>
        public static BranchController GetLocalDataForNombre(string nombre)
        { 
            try
            {
                Database db = databaseManager.GetLocalDataBase();
                IWhere query = QueryBuilder
                    .Select(SelectResult.All())
                    .From(DataSource.Database(db))
                    .Where(Expression.Property("name").EqualTo(Expression.String(nombre)));
                var results = query.Execute().AllResults();
                if (results.Count > 0)
                {
                    return SetBranch(results[0]);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks the API for pickup-enabled stores and reports whether one has a Name exactly equal
        /// to tienda. storeFound stays false whenever the body is empty or unparsable, so read it
        /// together with the status: false with Error means the answer is unknown, not that the
        /// store lacks pickup.
        /// </summary>
        public static void GetTiendaPickUp(string tienda, CallbackTiendaPickUp callback) 
        {
            var headerParams = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            var bodyParams = new Dictionary<string, object> { };
            bodyParams = new Dictionary<string, object> { { "isStorePickup", true } };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetTiendasPickUp, headerParams, bodyParams, (requestStatus, response, error) =>
            {
                var message = error;
                bool storeFound = false;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var storiesResponse = JsonConvert.DeserializeObject<StoriesResponse>(response);

                        if (storiesResponse != null && storiesResponse.Stories != null)
                        {
                            storeFound = storiesResponse.Stories.Any(p => p.Name == tienda);
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(e);
                            message = e.Message;
                        }
                    }
                }

                callback?.Invoke(storeFound, requestStatus, message);
            });
        }

        /// <summary>
        /// Rebuilds TiendasPickUp from the same endpoint: the list is reset before the request,
        /// then filled with every returned Name in response order, duplicates included. The
        /// callback receives only the status and message, so callers read the names from
        /// TiendasPickUp.
        /// </summary>
        public static void GetAndSaveTiendasPickUp(Callback callback) 
        {
            var headerParams = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            var bodyParams = new Dictionary<string, object> { };
            bodyParams = new Dictionary<string, object> { { "isStorePickup", true } };

            TiendasPickUp = new List<string>();
            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetTiendasPickUp, headerParams, bodyParams, (requestStatus, response, error) =>
            {
                var message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var storiesResponse = JsonConvert.DeserializeObject<StoriesResponse>(response);

                        if (storiesResponse != null && storiesResponse.Stories != null)
                        {
                            storiesResponse.Stories.ForEach(tienda =>
                            {
                                TiendasPickUp.Add(tienda.Name);
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(e);
                            message = e.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Works on BranchController rows in the SQLite store behind Local.Instance, not on the
        /// Couchbase catalogue the query methods read; each row goes through DeleteLocal so every
        /// deletion is logged.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var locations = Local.Instance.Table<BranchController>().ToList();

            locations.ForEach(item =>
            {
                item.DeleteLocal();
            });
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[BranchController] Deleting id{0}…", Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[BranchController] Deleted id{0}.", Id);
        }

        /// <summary>
        /// Returns null when the result has no dictionary under nombreDB. Direccion has three
        /// lines: address1; city and stateAddress; then "C.P. " and postalCode read as an integer,
        /// so a postalCode of 86000 gives "C.P. 86000 " with a trailing space. Missing booleans
        /// read as false, so a document without active never passes GetAllLocalData's filter.
        /// </summary>
        private static BranchController SetBranch(Couchbase.Lite.Query.Result result)
        {
            var locationDoc = result.GetDictionary(nombreDB);
            if (locationDoc != null)
            {
                var location = new BranchController
                {
                    Id = locationDoc.GetLong("locationId"),
                    Nombre = locationDoc.GetString("name") ?? "",
                    Direccion = $"{locationDoc.GetString("address1")}\n{locationDoc.GetString("city")}, {locationDoc.GetString("stateAddress")}\nC.P. {locationDoc.GetInt("postalCode")} ",
                    Activo = locationDoc.GetBoolean("active"),
                    RecolectarTienda = locationDoc.GetBoolean("pickup"),
                    IsMercantilPrice = locationDoc.GetBoolean("IsMercantilPrice")
                };
                return location;
            }
            return null;
        }
    }
}
