/*
 * A plain data holder with a store's name, address, hours and phone as strings; it has no SQLite
 * mapping.
 */
namespace Garrino.Mobile.Models
{
    public class CommunityStore
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Hours { get; set; }
        public string PhoneNumber { get; set; }
    }
}
