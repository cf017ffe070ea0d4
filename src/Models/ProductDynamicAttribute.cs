/*
 * Ties an Id and an ItemId to one DynamicAttribute object.
 */
namespace Garrino.Mobile.Models
{
    public class ProductDynamicAttribute
    {
        public string Id { get; set; }
        public long ItemId { get; set; }
        public DynamicAttribute DynamicAttribute { get; set; }
    }
}
