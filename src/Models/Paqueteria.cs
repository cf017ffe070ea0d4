/*
 * SQLite carrier row keyed by a string Id, with the carrier's name and URL.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Paqueteria
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public string CarrierName { get; set; }
        public string CarrierUrl { get; set; }
    }
}
