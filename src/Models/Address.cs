/*
 * An SQLite-mapped postal address keyed by a string AddressId. ProfileId is stored as a plain long
 * alongside the street, building, door, colony, city, county, state, country, postal-code and
 * phone texts.
 */
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Address
    {
        /// <summary>
        /// The key is a string, so its value has to be supplied before the row is inserted; it is
        /// also marked unique.
        /// </summary>
        [PrimaryKey, Unique]
        public string AddressId { get; set; }
        public long ProfileId { get; set; }
        public string AddressNickName { get; set; }
        public string Address1 { get; set; }
        public string Address3 { get; set; }
        public string BuildingNumber { get; set; }
        public string DoorNumber { get; set; }
        public string Colony { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string PhoneNumber { get; set; }
    }
}
