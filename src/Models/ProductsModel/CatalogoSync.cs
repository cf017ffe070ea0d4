/*
 * Catalog data whose nullable Active leaves a missing value null rather than false.
 */
namespace Garrino.Mobile.Models.ProductsModel
{
    public class CatalogoSync
    {
        public long CatalogId { get; set; }
        public string CatalogName { get; set; }
        public string Url { get; set; }
        public bool? Active { get; set; }
        public string Media { get; set; }
    }
}
