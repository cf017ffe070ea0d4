using Android.App;
using AndroidX.AppCompat.App;

namespace Garrino.Mobile.Droid
{
    [Activity]
    public class CartListActivity : AppCompatActivity
    {
    }
}
