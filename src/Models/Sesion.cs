/*
 * Session ids and token; OnSignIn copies SesionId and UsuarioId from it.
 */
namespace Garrino.Mobile.Models
{
    public class Sesion
    {
        public long SesionId { get; set; }
        public long UsuarioId { get; set; }
        public string Token { get; set; }
    }
}
