/*
 * A sync shape for a package carrier: a long Id and Tipo, Enlace and Nombre strings.
 */
namespace Garrino.Mobile.Models.Ecommerce
{
    public class PaqueteriaSync
    {
        public long Id { get; set; }
        public string Tipo { get; set; }
        public string Enlace { get; set; }
        public string Nombre { get; set; }
    }
}
