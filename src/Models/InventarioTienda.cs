/*
 * Store inventory entry with an id, a name and a stock count; it has no storage attributes.
 */
using Newtonsoft.Json;

namespace Garrino.Mobile.Models
{
	public class InventarioTienda
	{
        public int Id { get; set; }
        public string Nombre { get; set; }
        public int Stock { get; set; }
    }
}
