/*
 * SQLite catalog row keyed by CatalogId, with a name, an active flag, a URL and media text.
 */
using Newtonsoft.Json;
using SQLite;

namespace Garrino.Mobile.Models
{
    public class CatalogoCB
    {
        [PrimaryKey, Unique]
        public long CatalogId { get; set; }
        public string CatalogName { get; set; }
        public bool Active { get; set; }
        public string Url { get; set; }
        public string Media { get; set; }
    }
}
