/*
 * SQLite row linking a RegistroId to a bucket, keyed by its own string id.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class BucketRegistro
    {
        [PrimaryKey, Unique]
        public string BucketRegistroId { get; set; }
        public int BucketId { get; set; }
        public string RegistroId { get; set; }
    }
}
