/*
 * A SKU record that mixes typed and raw fields. Prices and Size are doubles and the flags are real
 * bools, but dates, DynamicAttributes, Translations and image fields stay strings that this class
 * never parses. Quantity and Fulfiller are plain ints, so an unset value reads as 0, just like a
 * real zero.
 */
namespace Garrino.Mobile.Models
{
    public class Sku
    {
        public long Id { get; set; }
        public string AuxiliaryMedia { get; set; }
        public string BundleLinks { get; set; }
        public string DescriptionDefault { get; set; }
        public string Discountable { get; set; }
        public string DisplayNameDefault { get; set; }
        public string DynamicAttributes { get; set; }
        public string EndDate { get; set; }
        public bool FractionalQuantitiesAllowed { get; set; }
        public int Fulfiller { get; set; }
        public string ItemAcl { get; set; }
        public string LargeImage { get; set; }
        public double ListPrice { get; set; }
        public string Manufacturer_part_number { get; set; }
        public bool Nonreturnable { get; set; }
        public bool OnSale { get; set; }
        public bool OnlineOnly { get; set; }
        public int Quantity { get; set; }
        public string FixedReplacementProducts { get; set; }
        public double SalePrice { get; set; }
        public string SmallImage { get; set; }
        public string StartDate { get; set; }
        public string TaxStatus { get; set; }
        public string Template { get; set; }
        public string ThumbnailImage { get; set; }
        public string Translations { get; set; }
        public string UnitOfMeasure { get; set; }
        public double WholesalePrice { get; set; }
        public double Size { get; set; }
        public string Color { get; set; }
        public bool IsDiscontinued { get; set; }
    }
}
