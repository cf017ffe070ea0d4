/*
 * A product record with the same core names as Product but other types. Prices are nullable
 * decimals instead of doubles, Codigo is a nullable int instead of a string, and Visitas is a
 * nullable int instead of a short. It also adds Descontinuado and EsOferta. Copying it into
 * Product therefore means converting types and settling nulls, and a Visitas above 32767 does not
 * fit Product's short.
 */
namespace Garrino.Mobile.Models.ProductsModel
{
    public class ProductoSync
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string CategoriaId { get; set; }
        public string Categoria { get; set; }
        public string Catalogo { get; set; }
        public string CatalogoId { get; set; }
        public string SKU { get; set; }
        public string Imagen { get; set; }
        public string Thumbnail { get; set; }
        public bool? Wishlist { get; set; }
        public string Color { get; set; }
        public string Alto { get; set; }
        public decimal? PrecioRegular { get; set; }
        public decimal? PrecioOferta { get; set; }
        public string Talla { get; set; }
        public int? Codigo { get; set; }
        public string Descripcion { get; set; }
        public string DescripcionLarga { get; set; }
        public string Suela { get; set; }
        public string Marca { get; set; }
        public int? Visitas { get; set; }
        public bool? Descontinuado { get; set; }
        public string Calce { get; set; }
        public string Acabado { get; set; }
        public bool? EsOferta { get; set; }
        public decimal? PrecioRegularMercantil { get; set; }
        public decimal? PrecioOfertaMercantil { get; set; }
    }
}
