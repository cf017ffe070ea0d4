/*
 * Reads the "levels" database into NivelController objects, each with a Minimo–Maximo sales range,
 * a Porcentaje and an Adicional, and works out the current and next level for a sales total. One
 * of Sincronizar, InicializarCatalogo or InicializarSinSincronizar must run first, because they
 * set the static databaseManager that every other method uses. GetAllLocalData is the common
 * source. It maps rows through SetNivel, drops entries whose Id is 0 or less and sorts by Minimo,
 * and GetNivelSiguiente and GetFaltanteSiguienteNivel search that sorted list. GenerarJSONDatabase
 * instead writes the raw documents to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using System.IO;

namespace Garrino.Mobile.Controllers
{
    public class NivelController : Nivel
    {
        /// <summary>
        /// Replaced by each initialising method; queries made before any of them has run have no
        /// manager to use.
        /// </summary>
        private static DatabaseManager databaseManager;
        private static string nombreDB = "levels";

        /// <summary>
        /// Opens the local database without starting a replication here, then hands bucket 5 from
        /// BucketController to Sincronizador.Sincronizar.
        /// </summary>
        public static void Sincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            Bucket miBucket = BucketController.GetBucket(5);
            Sincronizador.Sincronizar(miBucket);

            
        }

        /// <summary>
        /// Writes every level document as a JSON array to nivel1.json in the app's personal folder.
        /// Entries are joined with commas, so two levels give "[{..},{..}]", and no levels give "[]".
        /// </summary>
        public static void GenerarJSONDatabase()
        {
            // Rows are serialized straight from the raw dictionaries, so documents with a missing
            // or "null" id, which GetAllLocalData drops, are written to the file too.
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            List<Result> listResult = query.Execute().AllResults();
            string informacion = "[";
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    // Under SelectResult.All() the document body sits under the database name key,
                    // here "levels".
                    DictionaryObject miObjeto = itemRes.GetDictionary(nombreDB);
                    var miJson = JsonConvert.SerializeObject(miObjeto);
                    informacion = informacion + miJson + ",";
                }
            }
            informacion = informacion.TrimEnd(',') + "]";

            string filename1 = "nivel1.json";
            string app_documents = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string fileLocation = Path.Combine(app_documents, filename1);
            // WriteAllText replaces any earlier nivel1.json, so each call leaves only the latest
            // dump.
            System.IO.File.WriteAllText(fileLocation, informacion);
        }

        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase(); ;
        }
        /// <summary>
        /// Assigns the manager before the pull replication task starts, so queries can run while
        /// documents are still arriving.
        /// </summary>
        public static Task InicializarCatalogo()
        {

            databaseManager = new DatabaseManager(nombreDB);
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new[] { DatabaseManager.User }, ReplicatorType.Pull);
            });
        }
        /// <summary>
        /// Opens the local database with no replication, for reading only the data already on the
        /// device.
        /// </summary>
        public static void InicializarSinSincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        /// <summary>
        /// No exception is caught here: an id that is not numeric makes short.Parse in SetNivel
        /// throw out of this method.
        /// </summary>
        public static List<NivelController> GetAllLocalData()
        {

            var niveles = new List<NivelController>();
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    NivelController nvl = SetNivel(itemRes);
                    if (nvl != null)
                    {
                        niveles.Add(nvl);
                    }
                }
            }
            // Ids of 0 come from missing, empty or "null" ids in SetNivel, so those documents
            // never appear. Sorting by Minimo gives ascending ranges, which GetNivelSiguiente and
            // GetFaltanteSiguienteNivel rely on when they pick the "first" or "next" level.
            return niveles.Where(p => p.Id > 0).OrderBy(p => p.Minimo).ToList();
        }

        /// <summary>
        /// Reads straight from the database, so the Id &gt; 0 filter of GetAllLocalData does not
        /// apply. Any exception, including one from parsing the id, returns null, the same result
        /// as no match.
        /// </summary>
        public static NivelController GetLocalDataForId(long id)
        {
            try
            {
                Database db = databaseManager.GetLocalDataBase();
                // The id is compared as its decimal text, so 3 is looked up as "3".
                IWhere query = QueryBuilder
                    .Select(SelectResult.All())
                    .From(DataSource.Database(db))
                    .Where(Expression
                    .Property("id")
                    .EqualTo(Expression.String(id.ToString())));
                List<Result> listResult = query.Execute().AllResults();
                if (listResult.Count > 0)
                {
                    return SetNivel(listResult[0]);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a level from the percentage alone, without reading the database; the range bounds
        /// and Adicional are all zero.
        /// </summary>
        public static NivelController GetNivelPorPorcentaje(int porcentaje)
        {
            try
            {

                return new NivelController
                {
                    Maximo = 0,
                    Minimo = 0,
                    Porcentaje = (short)porcentaje,
                    Adicional = 0,
                };
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Because the list is sorted by Minimo, the first level with a higher Porcentaje is the
        /// lowest-range one above it. For example, with percentages 5, 10 and 15 and porcentaje 5,
        /// the 10 level is returned. When no level has a higher percentage, a level of all zeros is
        /// returned; an exception while loading gives null.
        /// </summary>
        public static NivelController GetNivelSiguiente(int porcentaje)
        {
            try
            {
                var listaNiveles = GetAllLocalData();
                var nivelResponse = listaNiveles.Where(p => p.Porcentaje > porcentaje).FirstOrDefault();
                if (nivelResponse == null)
                {
                    nivelResponse = new NivelController
                    {
                        Maximo = 0,
                        Minimo = 0,
                        Porcentaje = 0,
                        Adicional = 0,
                    };
                }
                return nivelResponse;
            }
            catch (Exception ex)
            {
                return null;
            }
        }



        /// <summary>
        /// Returns how much more must be sold to reach the next level, formatted with ToString("C")
        /// as currency for the current culture.
        /// </summary>
        public static string GetFaltanteSiguienteNivel()
        {
            var ventaTotal = SaldoFavorController.TotalVentas;
            var listaNiveles = GetAllLocalData();
            // A level matches when sales are at least Minimo and at most Maximo plus 0.99, or when
            // it is open-ended (Maximo 0, Minimo above 0). Take levels 1000–4999 at 5% and
            // 5000-and-up at 10%. Sales of 3000 match the first level and the next is the 5000
            // level. Sales of 6000 match the open level, which is its own successor, so zero is
            // owed. Sales of 500 match nothing and the target is the 1000 level.
            var nivelResponse = listaNiveles.Where(p => ventaTotal >= p.Minimo && (ventaTotal <= p.Maximo + .99 || (p.Maximo == 0 && p.Minimo > 0))).FirstOrDefault();
            NivelController siguiente;
            NivelController actual;
            if (nivelResponse == null)
            {
                actual = nivelResponse = new NivelController
                {
                    Maximo = 0,
                    Minimo = 0,
                    Porcentaje = 0,
                    Adicional = 0,
                };
                // With no matching level the first level above the sales is taken as the target;
                // when there is none, the empty level is its own successor.
                siguiente = listaNiveles.FirstOrDefault(p => p.Minimo > ventaTotal) ?? actual;
            }
            else
            {
                actual = nivelResponse;
                // An open-ended top level, or the last level in the list, is its own successor;
                // otherwise the next level in Minimo order is taken.
                siguiente = nivelResponse.Maximo == 0 ? nivelResponse : listaNiveles.ElementAtOrDefault(listaNiveles.IndexOf(nivelResponse) + 1) ?? nivelResponse;

            }
            // Compares the current level's percentage with the next level's; when they are
            // equal (the level is its own successor) nothing is owed and zero is returned.
            if (actual.Porcentaje != siguiente.Porcentaje)
            {
                // The amount is the next level's Minimo minus the sales, so in the example sales
                // of 3000 give 5000 - 3000 = 2000 and sales of 500 give 1000 - 500 = 500. Distinct
                // levels that share a percentage also take the zero branch below.
                return (siguiente.Minimo - ventaTotal).ToString("C");
            }
            else
            {
                return 0.ToString("C");
            }
          
        }
        /// <summary>
        /// An id that is missing, empty or the text "null" becomes 0, so GetAllLocalData can drop
        /// it; any other non-numeric text makes short.Parse throw. Missing numbers read as 0, and
        /// percentage and adicional are cast to short.
        /// </summary>
        private static NivelController SetNivel(Result result)
        {
            var entry = result.GetDictionary(nombreDB);
            if (entry != null)
            {
                var idString = entry.GetString("id");
                return new NivelController
                {
                    Id = string.IsNullOrEmpty(idString) || idString == "null" ? (short)0 : short.Parse(idString),
                    Minimo = entry.GetInt("min"),
                    Maximo = entry.GetInt("max"),
                    Porcentaje = (short)entry.GetInt("percentage"),
                    Adicional = (short)entry.GetInt("adicional")
                };
            }
            return null;
        }
        

        public delegate void Callback(RequestStatusEnum requestStatus, string message);
    }
}
