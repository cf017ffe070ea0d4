/*
 * Maps documents from the "sku" database to Sku objects with text, price, stock and flag fields.
 * InicializarCatalogo must run first to set the static DatabaseManager and start a pull
 * replication. GetAllLocalData maps every row. GetLocalDataForId queries a single SKU by its
 * numeric "ID" property and returns null when nothing matches or any exception occurs. Both build
 * their objects through SetSku.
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

namespace Garrino.Mobile.Controllers
{
    public class SkuController
    {
        private static DatabaseManager databaseManager;
        private static string nombreDB = "sku";
        /// <summary>
        /// The manager is assigned before the replication task is launched, so local queries can
        /// run while it is still pulling.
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
        /// No exception is caught here, and rows without a body under "sku" are left out. An empty
        /// database gives an empty list.
        /// </summary>
        public static List<Sku> GetAllLocalData()
        {

            var skus = new List<Sku>();
            Database db = databaseManager.GetLocalDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    Sku sku = SetSku(itemRes);
                    if (sku != null)
                    {
                        skus.Add(sku);
                    }
                }
            }
            return skus;
        }

        /// <summary>
        /// Errors are swallowed and reported as null, so a caller cannot tell a failure from a
        /// missing SKU.
        /// </summary>
        public static Sku GetLocalDataForId(long id)
        {
            try
            {
                List<Sku> listaSku = GetAllLocalData();
                Database db = databaseManager.GetLocalDataBase();
                // The filter uses "ID" in capitals, the same name SetSku reads; property names are
                // case sensitive, so "id" would match nothing. The value is compared as a number,
                // so id 42 matches a stored 42.
                IWhere query = QueryBuilder
                    .Select(SelectResult.All())
                    .From(DataSource.Database(db))
                    .Where(Expression
                    .Property("ID")
                    .EqualTo(Expression.Long(id)));
                List<Result> listResult = query.Execute().AllResults();
                if (listResult.Count > 0)
                {
                    return SetSku(listResult[0]);
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Missing fields take Couchbase Lite's defaults: null for text, 0 for numbers and false
        /// for flags. A document lacking "ID" therefore yields an Sku with Id 0. Null is returned
        /// only when the row has no body under "sku".
        /// </summary>
        private static Sku SetSku(Result result)
        {
            var entry = result.GetDictionary(nombreDB);
            if (entry != null)
            {
                return new Sku
                {
                    Id = entry.GetLong("ID"),
                    AuxiliaryMedia = entry.GetString("auxiliaryMedia"),
                    BundleLinks = entry.GetString("bundleLinks"),
                    DescriptionDefault = entry.GetString("descriptionDefault"),
                    Discountable = entry.GetString("discountable"),
                    DisplayNameDefault = entry.GetString("displayNameDefault"),
                    DynamicAttributes = entry.GetString("dynamicAttributes"),
                    EndDate = entry.GetString("endDate"),
                    FractionalQuantitiesAllowed = entry.GetBoolean("fractionalQuantitiesAllowed"),
                    Fulfiller = entry.GetInt("fulfiller"),
                    ItemAcl = entry.GetString("itemAcl"),
                    LargeImage = entry.GetString("largeImage"),
                    ListPrice = entry.GetDouble("listPrice"),
                    Manufacturer_part_number = entry.GetString("manufacturer_part_number"),
                    Nonreturnable = entry.GetBoolean("nonreturnable"),
                    OnSale = entry.GetBoolean("onSale"),
                    OnlineOnly = entry.GetBoolean("onlineOnly"),
                    Quantity = entry.GetInt("quantity"),
                    FixedReplacementProducts = entry.GetString("fixedReplacementProducts"),
                    SalePrice = entry.GetDouble("salePrice"),
                    SmallImage = entry.GetString("smallImage"),
                    StartDate = entry.GetString("startDate"),
                    TaxStatus = entry.GetString("taxStatus"),
                    Template = entry.GetString("template"),
                    ThumbnailImage = entry.GetString("thumbnailImage"),
                    Translations = entry.GetString("translations"),
                    UnitOfMeasure = entry.GetString("unitOfMeasure"),
                    WholesalePrice = entry.GetDouble("wholesalePrice"),
                    Size = entry.GetDouble("size"),
                    Color = entry.GetString("color"),
                    IsDiscontinued = entry.GetBoolean("isDiscontinued")
                };
            }
            return null;
        }

   

        public delegate void Callback(RequestStatusEnum requestStatus, string message);
    }
}
