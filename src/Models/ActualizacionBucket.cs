/*
 * Bucket update data: version, bucket id, changes text, pagination number and message; it has no
 * SQLite attributes.
 */
namespace Garrino.Mobile.Models
{
    public class ActualizacionBucket
    {
        public int Version { get; set; }
        public int BucketId { get; set; }
        public string Cambios { get; set; }
        public int Paginacion { get; set; }
        public string Mensaje { get; set; }
    }
}
