/*
 * Tracking entry with a numeric id, a name, a type and link text; it has no storage attributes.
 */
namespace Garrino.Mobile.Models
{
    public class PaqueteriaRastreo
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public string Enlace { get; set; }
    }
}
