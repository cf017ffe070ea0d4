/*
 * A sync shape with a string Id and nullable int bounds, percentage and Aditional; a missing value
 * stays null, unlike Nivel's non-nullable fields.
 */
namespace Garrino.Mobile.Models.Ecommerce
{
    public class NivelSync
    {
        public string Id { get; set; }
        public int? Min { get; set; }
        public int? Max { get; set; }
        public int? Percentage { get; set; }
        public int? Aditional { get; set; }
    }
}
