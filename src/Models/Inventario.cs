namespace Garrino.Mobile.Models
{
    public class Inventario
    {
    }
}
