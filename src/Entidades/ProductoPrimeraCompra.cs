/*
 * Pairs a SKU with its product id.
 */
using SQLite;

namespace Garrino.Mobile.Entidades
{
    public class ProductoPrimeraCompra
    {

        public string SKU { get; set; }

        public long ProductoId { get; set; }
    }
}
