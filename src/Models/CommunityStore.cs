namespace Garrino.Mobile.Models
{
    public class CommunityStore
    {
    }
}
