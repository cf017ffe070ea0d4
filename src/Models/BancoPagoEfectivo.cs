/*
 * Name and account pair with no behavior and no storage attributes.
 */
namespace Garrino.Mobile.Models
{
    public class BancoPagoEfectivo
    {
        public string Nombre { get; set; }
        public string Cuenta { get; set; }
    }
}
