/*
 * Pairs a product id with its favorite flag.
 */
namespace Garrino.Mobile.Entidades
{
    public class ProductoFavorito
    {
        
        public long Id { get; set; }

        public bool Favorito { get; set; }

    }
}
