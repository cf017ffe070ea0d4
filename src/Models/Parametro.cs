/*
 * Four string properties, with no table attributes or logic of their own.
 */
namespace Garrino.Mobile.Models
{
    public class Parametro
    {
        public string Id { get; set; }
        public string Valor { get; set; }
        public string TipoValor { get; set; }
        public string Descripcion { get; set; }
    }
}
