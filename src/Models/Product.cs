/*
 * A product row that sqlite-net maps to a table keyed by Id. Every array property carries Ignore,
 * so it is never saved or read back and holds values only in memory. Only single-value properties
 * such as SKU, Imagen, Color and Talla survive a reload.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Product
    {
        /// <summary>
        /// There is no AutoIncrement, so the caller sets Id, and a plain insert of an Id already
        /// stored breaks the primary-key constraint.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string CategoriaId { get; set; }
        public string Categoria { get; set; }
        public string Catalogo { get; set; }
        public string CatalogoId { get; set; }
        public string SKU { get; set; }
        /// <summary>
        /// SQLite compares column names without regard to case, so without Ignore this would clash
        /// with the SKU column.
        /// </summary>
        [Ignore]
        public string[] Sku { get; set; }
        public string Imagen { get; set; }
        [Ignore]
        public string[] Imagenes { get; set; }
        public string Thumbnail { get; set; }
        public bool Wishlist { get; set; }
        public string Color { get; set; }
        [Ignore]
        public string[] Colores { get; set; }
        public string Alto { get; set; }
        public double PrecioRegular { get; set; }
        public double PrecioOferta { get; set; }
        public double PrecioRegularMercantil { get; set; }
        public double PrecioOfertaMercantil { get; set; }
        public string Talla { get; set; }
        [Ignore]
        public string[] Tallas { get; set; }
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string DescripcionLarga { get; set; }
        public string Suela { get; set; }
        public string Acabado { get; set; }
        public string Calce { get; set; }
        public string Marca { get; set; }
        public int Pagina { get; set; }
        public short Visitas { get; set; }
        [Ignore]
        public long[] ProductosRelacionadosIds { get; set; }
        public string ProductoRelacionado { get; set; }
    }
}
