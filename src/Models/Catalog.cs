/*
 * An SQLite-mapped catalog entry keyed by a nullable long Id, with name, image, Url and Pagina
 * texts and plain ProductoId and CategoriaId numbers.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Catalog
    {
        [PrimaryKey]
        public long? Id { get; set; }
        public string Nombre { get; set; }
        public string Imagen { get; set; }
        public string Url { get; set; }
        public long ProductoId { get; set; }
        public long CategoriaId { get; set; }
        public string Pagina { get; set; }
    }
}
