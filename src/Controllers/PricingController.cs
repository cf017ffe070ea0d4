/*
 * Maps documents from the "pricing" database to Pricing objects. InicializarCatalogo must run
 * first, as it places the DatabaseManager in the static field and starts a pull replication on a
 * background task. GetAllLocalData returns every mapped entry, GetLocalDataForId the first match
 * on id, and GetPrecioPorSKU every entry for one SKU. Each passes rows through SetPrecio, which
 * skips documents whose id is the text "null". Only GetLocalDataForId catches exceptions,
 * returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidX.ViewPager2.Widget;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Garrino.Mobile.Models.PredefinedPricingModels;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
    public class PricingController
    {
        private static DatabaseManager databaseManager;
        private static string nombreDB = "pricing";
        /// <summary>
        /// The manager is replaced on each call and assigned before replication starts, so reads
        /// can begin before any documents arrive.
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
        /// Returns an empty list when the database holds no documents, or only ones that SetPrecio
        /// skips.
        /// </summary>
        public static List<Pricing> GetAllLocalData()
        {

            var precios = new List<Pricing>();
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    Pricing pricing = SetPrecio(itemRes);
                    if (pricing != null)
                    {
                        precios.Add(pricing);
                    }
                }
            }
            return precios;
        }

        /// <summary>
        /// Any failure, from getting the database to parsing productId in SetPrecio, is turned into
        /// null, the same result as no match.
        /// </summary>
        public static async Task<Pricing> GetLocalDataForId(string id)
        {
            try
            {
                Database db = await databaseManager.GetDataBase();
                // Filters on "id", the name SetPrecio reads; property names are case sensitive.
                IWhere query = QueryBuilder
                    .Select(SelectResult.All())
                    .From(DataSource.Database(db))
                    .Where(Expression
                    .Property("id")
                    .EqualTo(Expression.String(id)));
                List<Result> listResult = query.Execute().AllResults();
                if (listResult.Count > 0)
                {
                    return SetPrecio(listResult[0]);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The SKU text is parsed to a long before the query, so "123" looks up skuId 123, while
        /// null or non-numeric text throws here without being caught. Every matching document is
        /// returned, not just the first.
        /// </summary>
        public static List<Pricing> GetPrecioPorSKU(string sku)
        {
            var precios = new List<Pricing>();
            Database db = databaseManager.GetLocalDataBase();
            IWhere query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db))
                .Where(Expression
                .Property("skuId")
                .EqualTo(Expression.Long(long.Parse(sku))));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    Pricing pricing = SetPrecio(itemRes);
                    if (pricing != null)
                    {
                        precios.Add(pricing);
                    }
                }
            }
            return precios;
        }



        /// <summary>
        /// A missing id reads as null, which is not equal to "null", so such documents still pass
        /// the check. For productId, a missing or empty value gives 0; anything else goes through
        /// long.Parse, which throws on non-numeric text. Missing numeric fields read as 0.
        /// </summary>
        private static Pricing SetPrecio(Result result)
        {
            var entry = result.GetDictionary(nombreDB);
            if (entry != null && entry.GetString("id") != "null")
            {
                return new Pricing
                {
                    Id = entry.GetString("id"),
                    ComplexPrice = entry.GetDouble("complexPrice"),
                    EndDate = entry.GetString("endDate"),
                    ListPrice = entry.GetDouble("listPrice"),
                    ParentSkuId = entry.GetString("parentSkuId"),
                    PriceList = entry.GetString("priceList"),
                    ProductId = string.IsNullOrEmpty(entry.GetString("productId")) ? 0 : long.Parse(entry.GetString("productId")),
                    SkuId = entry.GetLong("skuId"),
                    StartDate = entry.GetString("startDate"),
                    PricingId = entry.GetString("pricingId"),

                };
            }
            return null;
        }


        public delegate void Callback(RequestStatusEnum requestStatus, string message);

    }
}
