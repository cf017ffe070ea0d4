/*
 * A stock count per SkuId and LocationId, with the item's Nombre.
 */
namespace Garrino.Mobile.Models
{
    public class Inventario
    {
        public string SkuId { get; set; }
        public long LocationId { get; set; }
        public string Nombre { get; set; }
        public int Stock { get; set; }
    }
}
