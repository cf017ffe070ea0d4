/*
 * An SQLite-mapped order line with a database-assigned Id, the OrderId it belongs to, a Name and a
 * Precio.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class OrderItem
    {
        /// <summary>
        /// SQLite assigns the id on insert, so new rows can leave it null.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public long OrderId { get; set; }
        public string Name { get; set; }
        public double Precio { get; set; }
    }
}
