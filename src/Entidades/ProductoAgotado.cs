/*
 * Holds the identifiers of a product that is out of stock.
 */
namespace Garrino.Mobile.Entidades
{
    public class ProductoAgotado
    {
        public string  Internet_Code{ get; set; }

        public string ProductId { get; set; }

        public string Sku_Id { get; set; }

        public string CommerceItemId { get; set; }
    }
}
