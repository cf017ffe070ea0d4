/*
 * An SQLite-mapped branch keyed by Id, holding a name, an address text and three flags: Activo,
 * RecolectarTienda and IsMercantilPrice.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Branch
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string Direccion { get; set; }
        public bool Activo { get; set; }
        public bool RecolectarTienda { get; set; }
        public bool IsMercantilPrice { get; set; }
    }
}
