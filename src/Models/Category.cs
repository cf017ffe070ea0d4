/*
 * An SQLite-mapped category keyed by Id, with an optional CategoryId and Orden, an Activo flag,
 * and CategoriasCadena and ProductosCadena held as single strings.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Category
    {
        [PrimaryKey]
        public long Id { get; set; }
        public long? CategoryId { get; set; }
        public string Nombre { get; set; }
        public string ImageUrl { get; set; }
        public string CategoriasCadena { get; set; }
        public string ProductosCadena { get; set; }
        public int? Orden { get; set; }
        public bool Activo { get; set; }
    }
}
