/*
 * An SQLite-mapped product line of an order. It has a database-assigned Id, OrderId and ProductId
 * numbers, Sku, Codigo, Nombre and Size texts, a long Quantity and a PrecioTotal.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class OrderProduct
    {
        /// <summary>
        /// SQLite fills the id on insert, so it is null until the row is saved.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public long OrderId { get; set; }
        public long ProductId { get; set; }
        public string Sku { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// Held as a long, not an int.
        /// </summary>
        public long Quantity { get; set; }
        public double PrecioTotal { get; set; }
    }
}
