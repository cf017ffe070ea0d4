/*
 * Links a product to a catalog, page and category; every link field is nullable, so any of them
 * may be absent.
 */
namespace Garrino.Mobile.Models.ProductsModel
{
    public class ProductoPorCatalogoSync
    {
        public string Id { get; set; }
        public long? ProductId { get; set; }
        public long? CatalogId { get; set; }
        public string CatalogName { get; set; }
        public int? Page { get; set; }
        public long? CategoryId { get; set; }
    }
}
