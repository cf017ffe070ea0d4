/*
 * SQLite row recording the version held for each bucket, keyed by BucketId.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Bucket
    {
        [PrimaryKey, Unique]
        public int BucketId { get; set; }
        public int Version { get; set; }
    }
}
