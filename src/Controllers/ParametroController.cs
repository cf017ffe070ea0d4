/*
 * Manages the parameter catalog held in a Couchbase Lite database named "parametro". It opens or
 * replicates that database, then queries it for key and value records that other controllers read
 * by id. The static databaseManager is shared by every method, so Sincronizar, InicializarCatalogo
 * or InicializarSinSincronizar has to run before any query, and each of them replaces the manager.
 */
using System;
using System.Collections.Generic;
using Garrino.Mobile.Models;
using Couchbase.Lite;
using Couchbase.Lite.Logging;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;

namespace Garrino.Mobile.Controllers
{
    public class ParametroController : Parametro
    {
        public delegate void Callback(Data.RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Set only by the three setup methods. Until one of them runs, GetDatabase,
        /// GetAllLocalData and GenerarJSONDatabase throw, while GetLocalDataForId returns null.
        /// </summary>
        static CouchBase.DatabaseManager databaseManager;
        static string nombreDB = "parametro";
        public static void Sincronizar()
        {
            databaseManager = new CouchBase.DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            // Opens the local database first, then hands the bucket returned by GetBucket(6) to
            // the shared synchronizer.
            Bucket bucket = BucketController.GetBucket(6);
            CouchBase.Sincronizador.Sincronizar(bucket);
        }


        public static Task InicializarCatalogo()
        {
            databaseManager = new CouchBase.DatabaseManager(nombreDB);
            // Runs a pull replication with an array that holds only the user name stored by
            // GatewayController.GetRemoteCredenciales, so that call must have finished first for
            // the name to be set. The returned task ends when the replication call completes.
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new String[] { CouchBase.DatabaseManager.User }, ReplicatorType.Pull, false);
            });
        }

        public static void InicializarSinSincronizar()
        {
            databaseManager = new CouchBase.DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }
        public static List<Parametro> GetAllLocalData()
        {
            List<Parametro> parametros = new List<Parametro>();
            var database = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All())
                            .From(DataSource.Database(database));
            // Each result row is mapped by SetParametro, and rows without the nested dictionary
            // are skipped, so an empty database gives an empty list.
            var lstResult = query.Execute().AllResults();
            if (lstResult.Count > 0)
            {
                foreach (var item in lstResult)
                {
                    var parametro = SetParametro(item);
                    if (parametro != null) parametros.Add(parametro);
                }
            }
            return parametros;
        }

        public static void GenerarJSONDatabase()
        {
           
            var database = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All())
                            .From(DataSource.Database(database));
            var lstResult = query.Execute().AllResults();
            // Documents are joined with commas; the last one's comma is dropped before the bracket.
            string json = "[";
            if (lstResult.Count > 0)
            {
                foreach (var item in lstResult)
                {
                    var reader = item.GetDictionary(nombreDB);
                    json += JsonConvert.SerializeObject(reader) + ",";
                }
            }
            // With no documents the string is just "[", which trimming leaves alone, so the file
            // holds "[]".
            json = json.TrimEnd(',') + "]";

            //Create file path
            var filename1 = "parametro1.json";
            // The file goes in the app's personal folder, and WriteAllText overwrites any earlier
            // export.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename1);
            System.IO.File.WriteAllText(filePath, json);
        }
        public static Models.Parametro GetLocalDataForId(string id)
        {
            try
            {
                var database = databaseManager.GetLocalDataBase();
                // Matches the document's Id property exactly and uses only the first match. Any
                // failure, including a manager that was never set, gives null.
                var query = QueryBuilder.Select(SelectResult.All())
                            .From(DataSource.Database(database))
                            .Where(Expression.Property("Id").EqualTo(Expression.String(id)));
                var lstResult = query.Execute().AllResults();

                if (lstResult.Count > 0)
                {
                    return SetParametro(lstResult[0]);
                }
            }
            catch (Exception) { }
            return null;
        }

        public static String GetParametroValor(string id)
        {
            var parametro = GetLocalDataForId(id);
            // A missing parameter gives an empty string, which callers such as
            // SaldoFavorController treat as unset.
            if (parametro != null)
                return parametro.Valor;
            else
                return string.Empty;
        }

        private static Models.Parametro SetParametro(Result result)
        {
            // SelectResult.All() nests each document under the database name, so this reads the
            // "parametro" key. A field that is absent reads as null.
            var reader = result.GetDictionary(nombreDB);
            if (reader != null)
            {
                return new Models.Parametro
                {
                    Id = reader.GetString("Id"),
                    Valor = reader.GetString("Valor"),
                    TipoValor = reader.GetString("TipoValor"),
                    Descripcion = reader.GetString("Descripcion"),
                };
            }
            return null;
        }
    }
}
