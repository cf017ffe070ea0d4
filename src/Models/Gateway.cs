/*
 * Holds a Usuario and Clave pair as plain strings.
 */
namespace Garrino.Mobile.Models
{
    public class Gateway
    {
        public string Usuario { get; set; }
        public string Clave { get; set; }
    }
}
