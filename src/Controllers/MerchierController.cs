/*
 * Loads catalog entries from the "merchier" database into Merchier objects. InicializarCatalogo
 * must run first. It puts a new DatabaseManager into the static field that GetAllLocalData reads,
 * then starts a pull replication for DatabaseManager.User on a thread-pool task. GetAllLocalData
 * selects every document and passes each row to SetMerchier, which copies the stored fields,
 * nearly all as strings, and turns three date fields into DateTime values. Rows that yield no
 * object are dropped, so an empty database gives an empty list.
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


namespace Garrino.Mobile.Controllers
{
    public class MerchierController
    {
        /// <summary>
        /// Shared by every static method. It is null until InicializarCatalogo runs, and each later
        /// call replaces it with a new manager.
        /// </summary>
        private static DatabaseManager databaseManager;
        /// <summary>
        /// Names the database and is also the key under which Couchbase Lite returns a document's
        /// body when a query selects SelectResult.All(), which is why SetMerchier reads the
        /// dictionary under this name.
        /// </summary>
        private static string nombreDB = "merchier";
    
        /// <summary>
        /// The manager is assigned synchronously before Task.Run starts, so GetAllLocalData can be
        /// called as soon as this returns, even while the replication is still running. The
        /// returned task finishes when the awaited StartReplicationAsync call completes.
        /// </summary>
        public static Task InicializarCatalogo()
        {
            databaseManager = new DatabaseManager(nombreDB);
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new[] { DatabaseManager.User }, ReplicatorType.Pull);


            });
        }
        public static async Task<List<Merchier>> GetAllLocalData()
        {
            var merchiers = new List<Merchier>();
            // The database is obtained through the asynchronous GetDataBase, which is why this
            // method is async and callers must await it.
            Database db = await databaseManager.GetDataBase();
            IFrom query = QueryBuilder
                .Select(SelectResult.All())
                .From(DataSource.Database(db));
            // AllResults materialises every row at once. Nothing in this method catches
            // exceptions, so a failure in SetMerchier, such as an unparseable date, ends the whole
            // load and reaches the caller.
            List<Result> listResult = query.Execute().AllResults();
            if (listResult.Count > 0)
            {
                foreach (var itemRes in listResult)
                {
                    Merchier merchier = SetMerchier(itemRes);
                    if (merchier != null)
                    {
                        merchiers.Add(merchier);
                    }
                }
            }
            return merchiers;
        }


        /// <summary>
        /// Returns null only when the row has no dictionary under nombreDB. Fields missing from the
        /// document come back as null strings.
        /// </summary>
        private static Merchier SetMerchier(Result result)
        {
            var entry = result.GetDictionary(nombreDB);
            if (entry != null)
            {
                // Each Convert.ToDateTime call turns a missing date (null) into DateTime.MinValue,
                // while text that does not parse as a date in the current culture throws
                // FormatException.
                Merchier mer = new Merchier
                {
                    Id = entry.GetString("id"),
                    AuxiliaryMedia = entry.GetString("auxiliaryMedia"),
                    CategoryInfos = entry.GetString("categoryInfos"),
                    CategoryItemType = entry.GetString("categoryItemType"),
                    ChildCategories = entry.GetString("childCategories"),
                    ChildCategoryGroup = entry.GetString("childCategoryGroup"),
                    ChildProductGroup = entry.GetString("childProductGroup"),
                    ChildProducts = entry.GetString("childProducts"),
                    ComputedCatalogs = entry.GetString("computedCatalogs"),
                    CreationDate = Convert.ToDateTime(entry.GetString("creationDate")),
                    DefaultParentCategory = entry.GetString("defaultParentCategory"),
                    Description = entry.GetString("description"),
                    DisplayName = entry.GetString("displayName"),
                    DynamicChildCategories = entry.GetString("dynamicChildCategories"),
                    DynamicChildProducts = entry.GetString("dynamicChildProducts"),
                    DynamicRelatedCategories = entry.GetString("dynamicRelatedCategories"),
                    EndDate = Convert.ToDateTime(entry.GetString("endDate")),
                    FixedParentCategories = entry.GetString("fixedParentCategories"),
                    FixedChildCategories = entry.GetString("fixedChildCategories"),
                    FixedChildProducts = entry.GetString("fixedChildProducts"),
                    ItemAcl = entry.GetString("itemAcl"),
                    Keywords = entry.GetString("keywords"),
                    LargeImage = entry.GetString("largeImage"),
                    LongDescription = entry.GetString("longDescription"),
                    OnlineSiteIds = entry.GetString("onlineSiteIds"),
                    ParentCatalogs = entry.GetString("parentCatalogs"),
                    ParentCategoriesForCatalog = entry.GetString("parentCategoriesForCatalog"),
                    ParentCategory = entry.GetString("parentCategory"),
                    ParentCategoryForCatalog = entry.GetString("parentCategoryForCatalog"),
                    RelatedCategories = entry.GetString("relatedCategories"),
                    RelatedCategoryGroup = entry.GetString("relatedCategoryGroup"),
                    SiteGroupIds = entry.GetString("siteGroupIds"),
                    SiteIds = entry.GetString("siteIds"),
                    SmallImage = entry.GetString("smallImage"),
                    StartDate = Convert.ToDateTime(entry.GetString("startDate")),
                    SubCatalogs = entry.GetString("subCatalogs"),
                    Template = entry.GetString("template"),
                    ThumbnailImage = entry.GetString("thumbnailImage"),
                    Type = entry.GetString("type"),
                    Version = entry.GetString("version"),
                    AncestorCategories = entry.GetString("ancestorCategories"),
                    AncestorCategoryIds = entry.GetString("ancestorCategoryIds")
                };


                return mer;
            }
            return null;
        }

        public delegate void Callback(RequestStatusEnum requestStatus, string message);

    }
}
