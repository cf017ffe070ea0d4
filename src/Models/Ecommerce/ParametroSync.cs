/*
 * A sync shape for one parameter: a string Id, a Valor kept as text, and TipoValor and
 * Descripcion.
 */
namespace Garrino.Mobile.Models.Ecommerce
{
    public class ParametroSync
    {
        public string Id { get; set; }
        public string Valor { get; set; }
        public string TipoValor { get; set; }
        public string Descripcion { get; set; }
    }
}
