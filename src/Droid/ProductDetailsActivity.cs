using System;
using Android.App;
using AndroidX.AppCompat.App;

namespace Garrino.Mobile.Droid
{
    [Activity]
    public class ProductDetailsActivity : AppCompatActivity
    {
        public const string ProductIdExtra = "ProductIdExtra";

        public static event EventHandler CambioFavorito;
    }
}
