/*
 * Shows one product from local data and closes with a toast when the id has no product. The size
 * spinner drives the rest: its first entry is a prompt, SelectedSize maps later positions onto
 * product.Tallas, and each size choice sends two stock requests. Their replies are applied only
 * while that size is still selected. The favourite box changes the product locally, sends the
 * change to the server and raises CambioFavorito. Adding to the cart needs a size and a whole
 * quantity of at least 1, and refreshes the cart badge on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FFImageLoading;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Entidades;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// One product (ProductIdExtra): images, prices as the list shows them, details, sizes with their
    /// stock per store, favourite, and adding a size to the cart.
    /// </summary>
    [Activity(Label = "ProductDetailsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProductDetailsActivity : AppCompatActivity
    {
        /// <summary>
        /// The id is read as a long, and a missing extra reads as 0.
        /// </summary>
        public const string ProductIdExtra = "ProductIdExtra";

        /// <summary>
        /// Raised with a ProductoFavorito as sender when the favourite is switched here.
        /// </summary>
        public static event EventHandler CambioFavorito;

        ProductController product;
        Spinner sizeSpinner;
        EditText quantityEditText;
        TextView cartTextView;
        TextView branchStockTextView;
        TextView storesStockTextView;
        View progressBarLinearLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_product_details);

            // An unknown id ends the screen before any view is wired, so every handler below can
            // use product without a null check.
            product = ProductController.GetLocalDataForId(Intent.GetLongExtra(ProductIdExtra, 0));
            if (product == null)
            {
                Toast.MakeText(this, Resource.String.detalle_no_disponible, ToastLength.Short).Show();
                Finish();
                return;
            }

            cartTextView = FindViewById<TextView>(Resource.Id.cartTextView);
            sizeSpinner = FindViewById<Spinner>(Resource.Id.sizeSpinner);
            quantityEditText = FindViewById<EditText>(Resource.Id.quantityEditText);
            branchStockTextView = FindViewById<TextView>(Resource.Id.branchStockTextView);
            storesStockTextView = FindViewById<TextView>(Resource.Id.storesStockTextView);
            progressBarLinearLayout = FindViewById(Resource.Id.progressBarLinearLayout);
            TextView originalPriceTextView = FindViewById<TextView>(Resource.Id.originalPriceTextView);
            CheckBox favoriteCheckBox = FindViewById<CheckBox>(Resource.Id.favoriteCheckBox);

            FindViewById<TextView>(Resource.Id.nameTextView).Text = product.Nombre;
            FindViewById<TextView>(Resource.Id.codeTextView).Text = GetString(Resource.String.detalle_codigo, product.Codigo);
            FindViewById<TextView>(Resource.Id.priceTextView).Text = product.AdjustedCurrentPrice.ToString("C");
            originalPriceTextView.Text = product.AdjustedOriginalPrice.ToString("C");
            // The original price is struck through and shown only when the product is on sale.
            originalPriceTextView.PaintFlags |= PaintFlags.StrikeThruText;
            originalPriceTextView.SetGone(!product.IsOnSale);
            // The long description is used when present; otherwise the short one.
            FindViewById<TextView>(Resource.Id.descriptionTextView).Text = product.DescripcionLarga ?? product.Descripcion;
            // The sizes have their own picker, so the details leave them out.
            FindViewById<TextView>(Resource.Id.detailsTextView).Text = string.Join("\n", product.Detalles.Where(d => d.Key != "Talla").Select(d => d.Key + ": " + d.Value));

            LinearLayout imagesLinearLayout = FindViewById<LinearLayout>(Resource.Id.imagesLinearLayout);
            // Each image gets its own view and loads by URL; a failed load is written to the
            // console and leaves that view empty.
            foreach (string imagen in product.Imagenes ?? new string[0])
            {
                ImageView imageView = new ImageView(this);
                imagesLinearLayout.AddView(imageView);
                ImageService.Instance.LoadUrl(imagen).Error(Console.WriteLine).Into(imageView);
            }

            // The first entry asks for a size, so none is chosen until the person picks one.
            List<string> tallas = new List<string> { GetString(Resource.String.detalle_elige_talla) };
            // With no sizes, the spinner holds only the prompt, so nothing can be added to the
            // cart.
            tallas.AddRange(product.Tallas ?? new string[0]);
            sizeSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_row, tallas);
            // The spinner also reports its initial prompt selection; the handler returns early
            // there because SelectedSize is null.
            sizeSpinner.ItemSelected += SizeSpinner_ItemSelected;

            favoriteCheckBox.Checked = product.Wishlist;
            // Checked is set before the handler is attached, so the starting value makes no server
            // call and raises no event.
            favoriteCheckBox.CheckedChange += FavoriteCheckBox_CheckedChange;
            FindViewById(Resource.Id.backButton).Click += (sender, e) => OnBackPressed();
            FindViewById(Resource.Id.cartButton).Click += (sender, e) => StartActivity(new Intent(this, typeof(CartListActivity)));
            FindViewById(Resource.Id.addToCartButton).Click += AddToCartButton_Click;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (product != null)
                SetCartBadge();
        }

        protected override void OnResume()
        {
            base.OnResume();
            AppAnalytics.Instance.LogEvent(Firebase.Analytics.FirebaseAnalytics.Event.ScreenView, new Dictionary<object, object> {
                { Firebase.Analytics.FirebaseAnalytics.Param.ScreenClass, "ProductDetails" },
                { Firebase.Analytics.FirebaseAnalytics.Param.ScreenName, "Product details" }
            });
        }

        void SetCartBadge()
        {
            // A missing local cart counts as 0, and a count of 0 or less hides the badge.
            long products = CartController.GetLocalData()?.TotalProducts ?? 0;
            cartTextView.Text = products.ToString();
            cartTextView.SetGone(products <= 0);
        }

        /// <summary>
        /// Position 0 is the prompt, so position n maps to Tallas[n - 1]; for example, position 2
        /// gives Tallas[1].
        /// </summary>
        string SelectedSize => sizeSpinner.SelectedItemPosition > 0 ? product.Tallas[sizeSpinner.SelectedItemPosition - 1] : null;

        void SizeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Both stock lines are cleared first, so choosing the prompt or a new size never
            // leaves the previous size's stock on screen.
            branchStockTextView.Text = string.Empty;
            storesStockTextView.Text = string.Empty;
            string talla = SelectedSize;
            if (talla == null)
                return;

            // The sku and the branch are taken when the size is chosen, and both replies filter
            // against these values.
            string sku = product.GetSkuTalla(talla);
            long? branchId = UserSessionController.GetLocalData()?.CurrentBranchId;
            // A reply for a size no longer chosen is dropped.
            product.GetInventarioProdutoPorTallaPorLocacion((requestStatus, message, inventario) => RunOnUiThread(() =>
            {
                if (SelectedSize != talla)
                    return;
                // The store line shows the entry for this sku at the person's current branch; when
                // none matches, including when there is no session, the request's message is shown
                // instead.
                var tienda = inventario.FirstOrDefault(i => i.SkuId == sku && i.LocationId == branchId);
                branchStockTextView.Text = tienda != null ? GetString(Resource.String.detalle_existencia_tienda, tienda.Nombre, tienda.Stock) : message;
            }));
            product.GetInventarioProdutoPorTalla((requestStatus, message, inventario) => RunOnUiThread(() =>
            {
                if (SelectedSize != talla)
                    return;
                // On success, every store holding this sku is listed one per line; otherwise the
                // message is shown.
                storesStockTextView.Text = requestStatus == RequestStatusEnum.Success
                    ? string.Join("\n", inventario.Where(i => i.SkuId == sku).Select(i => GetString(Resource.String.detalle_existencia, i.Nombre, i.Stock)))
                    : message;
            }));
        }

        void FavoriteCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> { { "sender", "FavoriteCheckBox" } });

            // The local flag and wishlist change at once; the server reply is only written to the
            // console, so local state keeps the person's choice whatever the reply.
            product.Wishlist = e.IsChecked;
            if (e.IsChecked)
            {
                ProductController.AddLocalWishList(product.Id);
                product.AddProductWishlist((status, message) => Console.WriteLine("[App] Product {0} add with status {1} and message {2}", product.Id, status, message));
            }
            else
            {
                ProductController.RemoveLocalWishList(product.Id);
                product.DeleteProductWishlist((status, message) => Console.WriteLine("[App] Product {0} delete with status {1} and message {2}", product.Id, status, message));
            }
            // Raised on every switch, before any server reply arrives.
            CambioFavorito?.Invoke(new ProductoFavorito { Id = product.Id, Favorito = e.IsChecked }, EventArgs.Empty);
        }

        void AddToCartButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> { { "sender", "AddToCartButton" } });

            string talla = SelectedSize;
            if (talla == null)
            {
                Toast.MakeText(this, Resource.String.detalle_falta_talla, ToastLength.Short).Show();
                return;
            }
            // The quantity must parse as a whole number of at least 1; an empty field, letters,
            // 1.5 or 0 all give the same toast.
            if (!long.TryParse(quantityEditText.Text, out long quantity) || quantity < 1)
            {
                Toast.MakeText(this, Resource.String.detalle_falta_cantidad, ToastLength.Short).Show();
                return;
            }

            // The progress overlay stays up until the cart reply comes back.
            progressBarLinearLayout.Visibility = ViewStates.Visible;
            // The line carries the chosen size and its sku, looked up the same way as for the
            // stock.
            CartProductController line = new CartProductController { ProductId = product.Id, Quantity = quantity, Size = talla, Sku = product.GetSkuTalla(talla) };
            CartController.AgregarEditarProductoRemote(line, true, (requestStatus, message) => RunOnUiThread(() =>
            {
                progressBarLinearLayout.Visibility = ViewStates.Gone;
                if (requestStatus == RequestStatusEnum.Success)
                {
                    Toast.MakeText(this, Resource.String.detalle_agregado, ToastLength.Short).Show();
                    // The badge is refreshed from the local cart only after a successful add.
                    SetCartBadge();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(this, requestStatus, message);
                }
            }));
        }
    }
}
