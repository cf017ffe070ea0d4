/*
 * Shows a product list screen by placing a new ProductListFragment in its container. The activity
 * itself only changes the title when ShowFavoritesExtra is true. It also reports each finger lift
 * anywhere in the window through OnTouchUp.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Stand-alone product list: hosts ProductListFragment, in favourites mode when the intent
    /// carries ShowFavoritesExtra.
    /// </summary>
    [Activity]
    public class ProductListActivity : AppCompatActivity
    {
        public const string ShowFavoritesExtra = "ShowFavoritesExtra";

        /// <summary>
        /// Called after every Up touch in the window, once the views have handled it; null means
        /// nobody listens.
        /// </summary>
        public Action OnTouchUp { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_product_list);
            if (Intent.GetBooleanExtra(ShowFavoritesExtra, false))
            {
                Title = GetString(Resource.String.favorites_title);
            }
            // Replace swaps out any fragment already in the container instead of stacking a second
            // one.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.productListContainer, new ProductListFragment()).Commit();
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Normal dispatch runs first, so views react before the callback, and its result is
            // returned unchanged.
            var handled = base.DispatchTouchEvent(ev);
            if (ev.Action == MotionEventActions.Up)
            {
                OnTouchUp?.Invoke();
            }
            return handled;
        }
    }
}
