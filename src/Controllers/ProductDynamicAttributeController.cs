/*
 * Reads the "productdynamicattributes" database into ProductDynamicAttribute objects keyed by
 * item. InicializarCatalogo sets the static manager and starts a pull replication. GetAllLocalData
 * and GetAtributosPorProductoId both depend on that manager, and both map rows through
 * SetDynamicsAttributes. Each mapped object carries the document id, the item id and a new
 * DynamicAttribute instance.
 */
using System;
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
using System.Collections.Generic;



namespace Garrino.Mobile.Controllers
{
    public class ProductDynamicAttributeController
    {
        private static DatabaseManager databaseManager;
        private static string nombreDB = "productdynamicattributes";
        /// <summary>
        /// Reads can start as soon as this returns, since the manager is assigned before the
        /// replication task is launched.
        /// </summary>
        public static Task InicializarCatalogo()
        {

            databaseManager = new DatabaseManager(nombreDB);
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new[] { DatabaseManager.User },
                    ReplicatorType.Pull);


            });
        }

        /// <summary>
        /// Rows without a body under the database key are skipped, so the list may be shorter than
        /// the row count. An empty database gives an empty list.
        /// </summary>
        public static List<ProductDynamicAttribute> GetAllLocalData()
        {
           
            var atributos = new List<ProductDynamicAttribute>();
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    var pr = SetDynamicsAttributes(itemRes);
                    if (pr != null)
                    {
                        atributos.Add(pr);
                    }
                }
            }

            return atributos;
        }

        /// <summary>
        /// The item id is compared as a number. When several documents share it, only the first row
        /// in the query's result order is mapped, and no match gives null.
        /// </summary>
        public static ProductDynamicAttribute GetAtributosPorProductoId(long productoId)
        {
            var atributos = new List<ProductDynamicAttribute>();
            Database db = databaseManager.GetLocalDataBase();
            IWhere query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db))
                .Where(Expression
                .Property("itemId")
                .EqualTo(Expression.Long(productoId)));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                return SetDynamicsAttributes(listResult[0]);
            }
            return null;
        }

        private static ProductDynamicAttribute SetDynamicsAttributes(Result result)
        {
            // SelectResult.All() puts the document body under the database name, so a null entry
            // means the row has nothing to map. A missing itemId reads as 0.
            var entry = result.GetDictionary(nombreDB);
            if (entry != null)
            {
                var pr = new ProductDynamicAttribute
                {
                    Id = entry.GetString("id"),
                    ItemId = entry.GetLong("itemId"),
                };
                var data = JsonConvert.SerializeObject((entry.GetString("dynamicAttributes")));
                var dinamicAtributo = "";
                if (dinamicAtributo != null)
                {
                    pr.DynamicAttribute = new DynamicAttribute();
                }

                return pr;
            }
            return null;
        }


        public delegate void Callback(RequestStatusEnum requestStatus, string message);

    }
}
