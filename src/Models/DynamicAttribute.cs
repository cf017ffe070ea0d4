/*
 * An empty class with no members or behaviour.
 */
namespace Garrino.Mobile.Models
{
    public class DynamicAttribute
    {
    }
}
