/*
 * A plain data shape for a merchandising category, with no SQLite mapping. Almost every relation,
 * such as child and parent categories, products, catalogs, sites and ancestors, is held as a
 * single string, and nothing here splits or parses those strings. The three dates are non-nullable
 * DateTime values, so a date that is never set reads as DateTime.MinValue.
 */
using System;

namespace Garrino.Mobile.Models
{
    public class Merchier
    {
        /// <summary>
        /// The Id is a string, unlike the numeric keys of the SQLite models.
        /// </summary>
        public string Id { get; set; }
        public string AuxiliaryMedia { get; set; }
        /// <summary>
        /// Like the other list-like fields, this holds one string, not a collection.
        /// </summary>
        public string CategoryInfos { get; set; }
        public string CategoryItemType { get; set; }
        public string ChildCategories { get; set; }
        public string ChildCategoryGroup { get; set; }
        public string ChildProductGroup { get; set; }
        public string ChildProducts { get; set; }
        public string ComputedCatalogs { get; set; }
        /// <summary>
        /// Non-nullable, so it cannot show that the value is missing; an unset value is
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string DefaultParentCategory { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string DynamicChildCategories { get; set; }
        public string DynamicChildProducts { get; set; }
        public string DynamicRelatedCategories { get; set; }
        /// <summary>
        /// EndDate and StartDate can both be DateTime.MinValue if they are never assigned.
        /// </summary>
        public DateTime EndDate { get; set; }
        public string FixedParentCategories { get; set; }
        public string FixedChildCategories { get; set; }
        public string FixedChildProducts { get; set; }
        public string ItemAcl { get; set; }
        public string Keywords { get; set; }
        /// <summary>
        /// LargeImage, SmallImage and ThumbnailImage are kept as separate strings.
        /// </summary>
        public string LargeImage { get; set; }
        public string LongDescription { get; set; }
        public string OnlineSiteIds { get; set; }
        public string ParentCatalogs { get; set; }
        public string ParentCategoriesForCatalog { get; set; }
        public string ParentCategory { get; set; }
        public string ParentCategoryForCatalog { get; set; }
        public string RelatedCategories { get; set; }
        public string RelatedCategoryGroup { get; set; }
        public string SiteGroupIds { get; set; }
        public string SiteIds { get; set; }
        public string SmallImage { get; set; }
        public DateTime StartDate { get; set; }
        public string SubCatalogs { get; set; }
        public string Template { get; set; }
        public string ThumbnailImage { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// AncestorCategories and AncestorCategoryIds are two separate strings with nothing linking
        /// them here.
        /// </summary>
        public string AncestorCategories { get; set; }
        public string AncestorCategoryIds { get; set; }
    }
}
