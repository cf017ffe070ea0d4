/*
 * A sync shape for one store location, with no SQLite mapping. Almost every field is a string,
 * including GeoCode, Latitude, the start and end dates and the related-content lists, which are
 * kept unparsed. Numbers and flags are nullable, so a missing value stays null instead of becoming
 * 0 or false.
 */
namespace Garrino.Mobile.Models.Ecommerce
{
    public class TiendaSync
    {
        /// <summary>
        /// Same name and type as Inventario.LocationId.
        /// </summary>
        public long LocationId { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string Colony { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Nullable, so an absent distance is not read as zero.
        /// </summary>
        public int? Distance { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Kept as raw text and never parsed into a date here.
        /// </summary>
        public string EndDate { get; set; }
        public string ExternalLocationId { get; set; }
        public string FaxNumber { get; set; }
        public string GeoCode { get; set; }
        public string Hours { get; set; }
        public string Latitude { get; set; }
        public string Neighbourhood { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Nullable, like Active and IsMercantilPrice, so "not sent" stays different from false.
        /// </summary>
        public bool? PickUp { get; set; }
        public int? PostalCode { get; set; }
        public string RelatedArticles { get; set; }
        public string RelatedMediaContent { get; set; }
        public string SiteGroups { get; set; }
        public string Sites { get; set; }
        public string StartDate { get; set; }
        public string StateAdress { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        public bool? Active { get; set; }
        public bool? IsMercantilPrice { get; set; }
    }
}
