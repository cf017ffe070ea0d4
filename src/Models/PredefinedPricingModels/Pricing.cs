/*
 * A plain holder for one price entry tied to ProductId and SkuId. StartDate and EndDate stay
 * strings, so nothing here parses or checks them.
 */
namespace Garrino.Mobile.Models.PredefinedPricingModels
{
    public class Pricing
    {
        public string Id { get; set; }
        public double ComplexPrice { get; set; }
        public string EndDate { get; set; }
        public double ListPrice { get; set; }
        public string ParentSkuId { get; set; }
        public string PriceList { get; set; }
        public long ProductId { get; set; }
        public long SkuId { get; set; }
        public string StartDate { get; set; }
        public string PricingId { get; set; }
    }
}
