/*
 * Holds the name of the customer's default store.
 */
namespace Garrino.Mobile.Entidades
{
    public class StoreDefault
    {

        public string Name { get; set; }
        
    }
}
