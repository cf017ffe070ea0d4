/*
 * A plain postal-code record with a long Id and location strings, with no table attributes or
 * checks.
 */
namespace Garrino.Mobile.Models
{
    public class ZipCode
    {
        public long Id { get; set; }
        public string PostalCode { get; set; }
        public string Colony { get; set; }
        public string Municipality { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }
}
