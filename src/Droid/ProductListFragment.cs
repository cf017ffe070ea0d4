/*
 * Shows the product catalog for the user's current store branch. The screen has two modes: a
 * category tree, and a product list that opens when favorites mode is on or productsCategoryId is
 * set. Each navigation step (category tap, see all, search, catalog page, back) changes shared
 * state and then calls SetCategoriesAndProducts to redraw. That shared state is the two parallel
 * category stacks, the verTodo/verBusqueda/verCatalogo flags and productsCategoryId. The redraw
 * loads products, applies the filter choices returned by ProductFiltersActivity and the sort order
 * from the reorder dialog. Lifecycle overrides attach and detach hooks on the host activity and on
 * static events, and other handlers switch the branch through the cart and drive the sync-status
 * banner.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Transformations;
using Google.Android.Material.Dialog;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid.Dialogs;
using Garrino.Mobile.Droid.Helpers;
using Garrino.Mobile.Entidades;
using Java.Lang;
using Java.Nio;
using Java.Sql;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using static Android.Widget.TextView;
using static AndroidX.RecyclerView.Widget.RecyclerView;


namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Back-button and touch hooks are wired only when the host activity is a NavigationActivity or
    /// a ProductListActivity. With any other host, back presses and outside touches never reach
    /// this fragment.
    /// </summary>
    public class ProductListFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Request code passed to StartActivityForResult in OpenFilterDialog and matched in
        /// OnActivityResult, so only results from the filter screen update the filters.
        /// </summary>
        readonly int filterRequestCode = 1001;

        /// <summary>
        /// Chooses the panel SetCategoriesAndProducts draws: the product list when favorites mode
        /// is on or a product id string is set, otherwise the category tree. Clearing
        /// productsCategoryId, as IsBackPressed does, is what returns the screen to categories.
        /// </summary>
        protected bool ShowProducts => showFavorites || productsCategoryId != null;

        /// <summary>
        /// Favorites mode comes from the host intent in SetView and stays fixed for the lifetime of
        /// the view.
        /// </summary>
        private bool showFavorites;
        /// <summary>
        /// Set when a search is submitted, so that losing focus keeps the new text instead of
        /// restoring the previous one. Reset on every focus loss.
        /// </summary>
        private bool busquedaRealizada;
        /// <summary>
        /// verTodo, verBusqueda and verCatalogo record how product mode was entered ("see all",
        /// text search or catalog page). IsBackPressed uses them to decide how far to unwind the
        /// category stacks.
        /// </summary>
        private bool verTodo;
        private bool verBusqueda;
        private bool verCatalogo;
        /// <summary>
        /// Set when code empties the search box (back or catalog selection), so the focus-loss
        /// handler does not put the old text back.
        /// </summary>
        private bool limpiarBusqueda = false;
        /// <summary>
        /// Last catalog and page chosen in CatalogDialog, reused to reopen the dialog at the same
        /// place. IsBackPressed resets both to 0.
        /// </summary>
        private int catalogPage;
        /// <summary>
        /// int.MinValue and int.MaxValue are the "no price filter" sentinels. Any other pair counts
        /// as one active filter, and the bounds are applied as strict comparisons.
        /// </summary>
        private int selectedPriceFrom;
        private int selectedPriceTo;
        /// <summary>
        /// Radio-button resource id picked in the reorder dialog. OrdenarProductos sorts only for
        /// the three known ids, and any other value, including the initial 0, keeps the loaded
        /// order.
        /// </summary>
        private int selectedResourceId;
        private long catalogId;
        /// <summary>
        /// Product id string handed to ProductController.GetProductosIdAsync. Any non-null value
        /// puts the screen in product mode.
        /// </summary>
        private string productsCategoryId;

        private AutoCompleteTextView storeAutoComplete;
        private AutoCompleteTextView storeProductoAutoComplete;
        private Button filterButton;
        private CheckBox pricesCheckBox;
        private CoordinatorLayout categoriaCoordinatorLayout;
        private CoordinatorLayout productoCoordinatorLayout;
        private DialogoConfirmarConfiguracion configuracionDialogo;
        private EditText searchEditText;
        private ImageView buscarImageView;
        private ImageView cancelarBusquedaImageView;
        private ImageButton catalogSearchButton;
        private LinearLayout sincronizandoLayout;
        private LinearLayout sinConexionSincronizadorLayout;
        private LinearLayout cargandoSincronizadorLayout;
        private LinearLayout progressBarLinearLayout;
        /// <summary>
        /// Parallel stacks of tapped categories: numeric ids for breadcrumbs and the special-id
        /// checks, and CategoriasCadena strings for looking up subcategories. They are pushed and
        /// popped together, and code reads the count of one and indexes the other.
        /// </summary>
        private List<long> currentCategoryIds;
        private List<string> currentCategoryIdsCadena;
        /// <summary>
        /// Selected filter values. Null or empty means that attribute is not filtered, and each
        /// entry adds one to the count shown on the filter button.
        /// </summary>
        private List<string> selectedBrands;
        private List<string> selectedColors;
        private List<string> selectedFabrics;
        private List<string> selectedSizes;
        /// <summary>
        /// Two adapters share the ViewItem_Click handler. Which list a click belongs to is decided
        /// from ShowProducts, not from the sender.
        /// </summary>
        private SimpleRecyclerViewAdapter<CategoryController> adapter;
        private SimpleRecyclerViewAdapter<ProductController> productAdapter;
        /// <summary>
        /// Search text captured when the field gains focus. It is restored if the user leaves
        /// without submitting, and a submit with identical text is ignored.
        /// </summary>
        private string busquedaInicial;
        private SwipeRefreshLayout swipeProductoRefreshLayout;
        private SwipeRefreshLayout swipeCategoriaRefreshLayout;
        private RecyclerView recyclerView;
        private RecyclerView productoRecyclerView;
        private TextView cartTextView;
        private TextView cargandoSincronizadorTextView;
        private TextView resultsTextView;
        private TextView sectionTextView;
        private TextView sectionProductoTextView;
        private ToggleButton gridListToggleButton;
        private UserSessionController userSession;
        private TextView searchHelperTextView;
        private TextView sinConexionSincronizadorTextView;
        private TextView notificacionBadgeTextView;
        /// <summary>
        /// Reports whether the last touch landed on the search box, so OnTouchUp keeps focus in
        /// that case.
        /// </summary>
        private TouchListener touchListener;
        private View backHeaderLayout;
        private View sectionLayout;
        private View searchHelperLayout;
        private View seeAllButton;
        private View productsMenuLayout;
        private View titleImageView;
        private View separadorBuscarView;
        /// <summary>
        /// Order matches the rows of the branch dropdowns, so a dropdown position indexes this list
        /// directly.
        /// </summary>
        private List<BranchController> branches;
        /// <summary>
        /// Unfiltered products from the last load. Filters and sorting are re-applied to it without
        /// reloading when SetCategoriesAndProducts gets false, and OpenFilterDialog passes it to
        /// the filter screen.
        /// </summary>
        private List<ProductController> listaProductos;
        /// <summary>
        /// Refreshed by SetCarrito. When it is null, a branch change is refused.
        /// </summary>
        private CartController cart;
        private string mensajeSinConexion;
        /// <summary>
        /// The delegates are stored so that OnDestroyView can remove exactly the instances added in
        /// SetView.
        /// </summary>
        private EventHandler actualizarNotificaciones;
        private EventHandler cambioFavorito;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// All view and state setup lives in SetView, so each recreated view starts again at the
        /// root category with no filters.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return SetView(inflater, container);
        }

        /// <summary>
        /// The cart badge is refreshed on every start, because the cart can change while other
        /// activities are in front.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            SetCarrito();

            if (Activity is NavigationActivity navigationActivity)
            {
                // OnStop clears these members by assigning null, so any other handler attached to
                // OnTouchUp or TiendaSeleccionada on the same activity is dropped as well.
                navigationActivity.IsBackPressed = IsBackPressed;
                navigationActivity.OnTouchUp += OnTouchUp;
                navigationActivity.TiendaSeleccionada += TiendaSeleccionada;
            }
            else if (Activity is ProductListActivity productListActivity)
            {
                productListActivity.OnTouchUp = OnTouchUp;
            }

            // Draws the banner from the current sync status before subscribing, so the screen is
            // right even if no further sync event arrives.
            ControlarMensajeSincronizar();
            // Balanced by the unsubscribe in OnStop.
            Sincronizador.ProductoSync += SincronizacionBucketsSecundariosTerminados;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Logged on every resume, including a return from cart, details or filter screens, not
            // only on first display.
            var eventDataScreen = new Dictionary<object, object>()
            { { "screen_class", "ProductList" },
              { "screen_name", "Product list" }
            };

            AppAnalytics.Instance.LogEvent("screen_view", eventDataScreen);
        }

        /// <summary>
        /// Undoes the hooks added in OnStart. The host must not call back into this fragment while
        /// it is stopped.
        /// </summary>
        public override void OnStop()
        {
            if (Activity is NavigationActivity navigationActivity)
            {
                navigationActivity.IsBackPressed = null;
                navigationActivity.OnTouchUp = null;
                navigationActivity.TiendaSeleccionada = null;
            }
            else if (Activity is ProductListActivity productListActivity)
            {
                productListActivity.OnTouchUp = null;
            }

            base.OnStop();
            Sincronizador.ProductoSync -= SincronizacionBucketsSecundariosTerminados;
        }

        /// <summary>
        /// The two events are static, so without these removals they would keep calling a fragment
        /// whose views are gone. Each is removed with the delegate instance saved when it was
        /// added.
        /// </summary>
        public override void OnDestroyView()
        {
            NotificationController.ActualizarNumeroNotificaciones -= actualizarNotificaciones;
            ProductDetailsActivity.CambioFavorito -= cambioFavorito;
            base.OnDestroyView();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled filter screens change nothing. When data is null, the price sentinels and
            // empty lists are used, which amounts to no filters.
            if (requestCode == filterRequestCode && resultCode == (int)Result.Ok)
            {
                selectedPriceFrom = data?.GetIntExtra(ProductFiltersActivity.PriceFromExtra, int.MinValue) ?? int.MinValue;
                selectedPriceTo = data?.GetIntExtra(ProductFiltersActivity.PriceToExtra, int.MaxValue) ?? int.MaxValue;
                selectedBrands = new List<string>(data?.GetStringArrayExtra(ProductFiltersActivity.BrandsExtra) ?? new string[0]);
                selectedColors = new List<string>(data?.GetStringArrayExtra(ProductFiltersActivity.ColorsExtra) ?? new string[0]);
                selectedFabrics = new List<string>(data?.GetStringArrayExtra(ProductFiltersActivity.FabricsExtra) ?? new string[0]);
                selectedSizes = new List<string>(data?.GetStringArrayExtra(ProductFiltersActivity.SizesExtra) ?? new string[0]);

                // Passes false, so filtering runs over the cached listaProductos without querying
                // products again.
                SetCategoriesAndProducts(false);
            }
        }
        #region -- Events Methods --
        /// <summary>
        /// Goes through the activity's back handling instead of calling IsBackPressed, so the
        /// header button and the system back key take the same path.
        /// </summary>
        private void BackButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "BackButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            Activity.OnBackPressed();
        }

        /// <summary>
        /// Called only after CartController.CambiarTienda succeeds. It makes the chosen branch both
        /// the current and the default one, updates the dropdowns of both panels, saves the session
        /// and then redraws.
        /// </summary>
        private void CambiarTiendaPerfil(int indice)
        {

            userSession.CurrentBranch = branches[indice];
            userSession.CurrentBranchId = userSession.CurrentBranch.Id;
            userSession.DefaultBranch = branches[indice];
            userSession.DefaultBranchId = userSession.CurrentBranch.Id;
            storeAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
            storeProductoAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);

            userSession.SaveLocal();
            SetCategoriesAndProducts();
        }

        private void CartButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "CartButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            OpenCart();
        }

        private void CatalogSearchButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "CatalogSearchButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            OpenCatalogSearchDialog();
        }

        /// <summary>
        /// The sender's Tag holds the product id (a long set in the product adapter's OnItem). The
        /// flag is written both to a freshly loaded local copy and to the adapter's copy, so the
        /// visible list stays in sync. The local wishlist is changed before the remote call, and
        /// the remote result is only logged.
        /// </summary>
        private void FavoriteCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "FavoriteCheckBox" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            ProductController product = ProductController.GetLocalDataForId((long)(sender as View).Tag);
            product.Wishlist = e.IsChecked;

            // Looks the product up by the same Tag id in the adapter's current list, which may be
            // filtered and sorted.
            ProductController listProduct = productAdapter.List.Where(p => p.Id == (long)(sender as View).Tag).FirstOrDefault();
            listProduct.Wishlist = e.IsChecked;

            if (e.IsChecked)
            {
                ProductController.AddLocalWishList(product.Id);
                product.AddProductWishlist((status, message) =>
                {
                    Console.WriteLine("[App] Product {0} add with status {1} and message {2}", product.Id, status, message);
                });
            }
            else
            {
                ProductController.RemoveLocalWishList(product.Id);
                product.DeleteProductWishlist((status, message) =>
                {
                    Console.WriteLine("[App] Product {0} delete with status {1} and message {2}", product.Id, status, message);
                });
            }
        }

        private void FilterButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "FilterButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            OpenFilterDialog();
        }


        /// <summary>
        /// Reloads so that the new column count and item view type take effect. When checked, the
        /// layout manager uses 1 span and items use view type 0 (item_product_row); when unchecked,
        /// 2 spans and item_product_tile.
        /// </summary>
        private void GridListToggleButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "GridListToggleButton" },
                  { "value", e.IsChecked ? "Grid" : "List"} 
                };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);

            SetCategoriesAndProducts(true);

        }
        /// <summary>
        /// The usage registration is sent before the screen opens. Its result is only logged and
        /// does not block opening.
        /// </summary>
        private void NotificationsButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "NotificationsButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);

            RegisterFuncionality((int)TipoFuncionalidadEnum.NotificationHistory);
            OpenNotifications();
        }
        /// <summary>
        /// Fire-and-forget: the callback writes to the console only, and a failure does not change
        /// what the user sees.
        /// </summary>
        private void RegisterFuncionality(int funcionalityId)
        {
            FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId, (requestStatus, message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    Console.WriteLine("Register FuncionalityId: {0}. Success message: {1} ", funcionalityId, message);
                }
                else
                {
                    Console.Error.WriteLine("Register Funcionality: {0}." + "Fail message: {1} ", funcionalityId, message);
                }
            });

        }

        private void PricesCheckBox_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "PricesCheckBox" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            OpenPricesDialog();
        }

        private void ReorderButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "ReorderButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            OpenReorderDialog();
        }

        /// <summary>
        /// Both lists are scrolled because only one is visible at a time, and the button does not
        /// check which.
        /// </summary>
        private void ScrollTopButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "ScrollTopButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            recyclerView.SmoothScrollToPosition(0);
            productoRecyclerView.SmoothScrollToPosition(0);
        }

        /// <summary>
        /// On focus gain the current text is remembered. On focus loss the text is restored unless
        /// a search was submitted or the box was cleared by code. Example: the box holds "shirt",
        /// the user types "shoes" and taps elsewhere without searching, and the box goes back to
        /// "shirt". Both flags are reset after every focus loss.
        /// </summary>
        private void SearchEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            searchHelperLayout.SetGone(!e.HasFocus);

            if (e.HasFocus)
            {
                busquedaInicial = searchEditText.Text;
                limpiarBusqueda = false;
            }
            else
            {
                if (!busquedaRealizada && !limpiarBusqueda)
                {
                    searchEditText.Text = busquedaInicial;
                }
                limpiarBusqueda = false;
                busquedaRealizada = false;
            }
            ConfigurarVistaControlBuscar(e.HasFocus, searchEditText.Text);
        }

        private void SearchEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            ConfigurarVistaControlBuscar(true, searchEditText.Text);
        }

        /// <summary>
        /// Opens every product of the deepest tapped category without pushing a new stack entry.
        /// verTodo tells IsBackPressed not to pop on return.
        /// </summary>
        private void SeeAllButton_Click(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "SeeAllButton" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);

            // The count is taken from the Cadena stack while the id stack is indexed, which relies
            // on the two being pushed and popped together.
            if (currentCategoryIdsCadena.Count > 0)
            {
                // Category id 601 loads its list through GetProductosOferta instead of the
                // per-category lookup.
                if (currentCategoryIds[currentCategoryIds.Count - 1] != 601)
                {
                    productsCategoryId = CategoryController.GetTodosProductosPorCategoria(currentCategoryIds[currentCategoryIds.Count - 1]);
                }
                else
                {
                    productsCategoryId = ProductController.GetProductosOferta();
                }
                verTodo = true;
                SetCategoriesAndProducts();
            }
        }

        /// <summary>
        /// Choosing the branch that is already current does nothing. Every refusal path writes the
        /// current branch name back into both dropdowns, because the AutoCompleteTextView has
        /// already shown the new selection.
        /// </summary>
        private void StoreAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "StoreAutoComplete" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);

            if (branches[e.Position].Id != userSession.CurrentBranch?.Id)
            {

                // Offline the change is refused with the configured no-connection message.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Without a local cart the change cannot be made, so it is refused with a
                    // toast.
                    if (cart == null)
                    {
                        storeAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                        storeProductoAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                        Toast.MakeText(Context, "No podemos cambiar de tienda en estos momentos.", ToastLength.Short).Show();
                        return;
                    }

                    // A non-empty cart asks for confirmation first, using the message built in
                    // GetConfiguracionMensaje. An empty cart switches straight away.
                    if ((cart?.TotalProducts ?? 0) > 0)
                    {
                        new ConfirmacionDialog(Activity, configuracionDialogo, respuesta =>
                        {
                            if (respuesta == RespuestaDialogoConfirmacionEnum.Aceptar)
                            {
                                CambiarTienda(e.Position);
                            }
                            else
                            {
                                // Only an explicit Cancelar restores the dropdown text. Any other
                                // non-accept answer leaves the text as shown.
                                if (respuesta == RespuestaDialogoConfirmacionEnum.Cancelar)
                                {
                                    storeAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                                    storeProductoAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                                }
                            }
                        });
                    }
                    else
                    {
                        CambiarTienda(e.Position);
                    }
                }
                else
                {
                    storeAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    storeProductoAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Fail, mensajeSinConexion, "OK", null);
                }

            }
        }

        /// <summary>
        /// Shows the progress overlay while CartController moves the cart to the chosen branch. On
        /// success the session is updated through CambiarTiendaPerfil; on failure the dropdowns are
        /// reverted and the returned message is shown. Either way the cart badge is refreshed and
        /// the overlay hidden.
        /// </summary>
        private void CambiarTienda(int indice)
        {
            progressBarLinearLayout.Visibility = ViewStates.Visible;
            BranchController branch = branches[indice];
            CartController.CambiarTienda(branch, (estatus, mensaje) =>
            {
                if (estatus == RequestStatusEnum.Success)
                {
                    CambiarTiendaPerfil(indice);
                }
                else
                {
                    storeAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    storeProductoAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    AppAlertDialog.ShowSimpleAlert(Context, estatus, mensaje, "OK", null);
                }

                SetCarrito();
                progressBarLinearLayout.Visibility = ViewStates.Gone;
            });
        }
        /// <summary>
        /// Pull-to-refresh only logs the gesture and stops both refresh indicators at once. No data
        /// is reloaded here.
        /// </summary>
        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "SwipeRefreshLayout" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);

            this.swipeCategoriaRefreshLayout.Refreshing = false;
            this.swipeProductoRefreshLayout.Refreshing = false;
        }

        /// <summary>
        /// Every editor action is logged, but only the Search action is handled. Empty text, or
        /// text equal to what was there when focus began, starts no search. OnTouchUp still runs,
        /// which hides the keyboard and drops focus.
        /// </summary>
        private void SearchEditText_EditorAction(object sender, EditorActionEventArgs e)
        {
            var eventData = new Dictionary<object, object>()
                { { "sender", "SearchEditText" } };

            AppAnalytics.Instance.LogEvent("button_pressed", eventData);
            if (e.ActionId == ImeAction.Search)
            {
                if (!string.IsNullOrEmpty(searchEditText.Text) && searchEditText.Text != busquedaInicial)
                {
                    progressBarLinearLayout.Visibility = ViewStates.Visible;
                    // Set before focus is lost, so SearchEditText_FocusChange keeps the submitted
                    // text instead of restoring busquedaInicial.
                    busquedaRealizada = true;
                    verBusqueda = true;
                    productsCategoryId = ProductController.GetProductosBusqueda(searchEditText.Text);

                    // Filters chosen for the previous results are dropped, because the new search
                    // returns a different product set.
                    LimpiarFiltros();
                    SetCategoriesAndProducts();
                }
                OnTouchUp();
            }
        }

        /// <summary>
        /// While the field is focused, the search icon, catalog button and separator are hidden and
        /// the cancel icon and helper text shown. The inline clear drawable appears only when there
        /// is text. Unfocused, the reverse applies and the clear drawable is always removed.
        /// </summary>
        private void ConfigurarVistaControlBuscar(bool focused, string texto)
        {
            buscarImageView.SetGone(focused);
            cancelarBusquedaImageView.SetGone(!focused);

            if (focused)
            {
                catalogSearchButton.Visibility = ViewStates.Gone;
                separadorBuscarView.Visibility = ViewStates.Gone;
                searchHelperLayout.Visibility = ViewStates.Visible;
                if (!string.IsNullOrEmpty(texto))
                {
                    searchEditText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.ic_clear, 0);
                }
                else
                {
                    searchEditText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
                }

            }
            else
            {
                searchEditText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
                catalogSearchButton.Visibility = ViewStates.Visible;
                separadorBuscarView.Visibility = ViewStates.Visible;
                searchHelperLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Shared click handler for both adapters. A product click opens the details screen. A
        /// category click pushes the category on both stacks and decides whether the next screen is
        /// a product list or another category level.
        /// </summary>
        private void ViewItem_Click(object sender, EventArgs e)
        {
            // With an empty product adapter the click is treated as a category click, resolved
            // against recyclerView.
            if (ShowProducts && productAdapter.ItemCount > 0)
            {
                int position = (sender as View).GetAdapterPositionInRecyclerView(productoRecyclerView);
                System.Console.WriteLine("Clicked on view item {0}", position);

                ProductController product = productAdapter.List[position];
                OpenProductWithId(product.Id);
            }
            else
            {
                int position = (sender as View).GetAdapterPositionInRecyclerView(recyclerView);
                System.Console.WriteLine("Clicked on view item {0}", position);

                CategoryController category = adapter.List[position];
                // Pushed before the checks below, because the depth test and the breadcrumb both
                // count the newly tapped category.
                currentCategoryIds.Add(category.Id);
                currentCategoryIdsCadena.Add(category.CategoriasCadena);
                // Choice order: ids starting with "99" are see-all entries; an empty
                // CategoriasCadena means a leaf whose products come from ProductosCadena; a depth
                // of three or more jumps to all products of the tapped category. Anything else
                // stays in category mode and shows the subcategories.
                if (category.Id.ToString().StartsWith("99"))
                {
                    // 99601 is the "99" form of 601 and goes to GetProductosOferta, as 601 does in
                    // SeeAllButton_Click.
                    if (category.Id == 99601)
                    {
                        productsCategoryId = ProductController.GetProductosOferta();
                    }
                    else
                    {
                        // Category ids beginning with "99" stand for a "see all" entry of the
                        // parent category. Dropping the "99" prefix gives the parent id, so 99123
                        // yields 123 and 999123 yields 9123.
                        long parentCategoryId = long.Parse(category.Id.ToString().Substring(2));
                        productsCategoryId = CategoryController.GetTodosProductosPorCategoria(parentCategoryId);
                    }
                }
                else if (string.IsNullOrEmpty(category.CategoriasCadena))
                {
                    productsCategoryId = category.ProductosCadena;
                }
                else if (currentCategoryIds.Count >= 3)
                {
                    // Example: the first two taps show subcategory lists, and the third tap opens
                    // a product list even if that category has children.
                    productsCategoryId = CategoryController.GetTodosProductosPorCategoria(currentCategoryIds[currentCategoryIds.Count - 1]);
                }
                
                // Not reached when no branch set productsCategoryId, so the redraw stays in
                // category mode one level deeper.
                SetCategoriesAndProducts();
            }
        }

        #endregion

        /// <summary>
        /// Builds the confirmation shown before switching branch with items in the cart. The
        /// message comes from the MensajeVaciarCarrito parameter, with fixed button texts and no
        /// title.
        /// </summary>
        private void GetConfiguracionMensaje()
        {
            string mensaje = ParametroController.GetParametroValor("MensajeVaciarCarrito");
            configuracionDialogo = new DialogoConfirmarConfiguracion
            {
                Titulo = string.Empty,
                Mensaje = mensaje,
                TextoAceptar = "Aceptar",
                TextoCancelar = "Cancelar"
            };
        }

        private void CargarProductos()
        {
            SetCategoriesAndProducts();
        }

        /// <summary>
        /// Returns false when the fragment handled back by stepping up one level, and true only at
        /// the root category screen with nothing to undo. In product mode it leaves product mode,
        /// clears the search box and pops a level only when needed. In category mode it pops one
        /// level.
        /// </summary>
        private bool IsBackPressed()
        {
            if (productsCategoryId != null)
            {
                productsCategoryId = null;
                // TextChanged is detached while the text is cleared, so SearchEditText_TextChanged
                // does not switch the search controls to their focused look.
                searchEditText.TextChanged -= SearchEditText_TextChanged;
                searchEditText.Text = string.Empty;
                searchEditText.TextChanged += SearchEditText_TextChanged;
                limpiarBusqueda = true;

                // Entered by a category tap: pop the category that tap pushed, which returns to
                // its parent's subcategory list.
                if (!verTodo && !verBusqueda && !verCatalogo)
                {
                    currentCategoryIds.RemoveAt(currentCategoryIds.Count - 1);
                    currentCategoryIdsCadena.RemoveAt(currentCategoryIdsCadena.Count - 1);
                }
                else
                {
                    verTodo = false;
                    verBusqueda = false;
                    verCatalogo = false;
                    catalogId = 0;
                    catalogPage = 0;
                    // Entered by see-all, search or catalog: those paths push nothing, so the
                    // stack is popped only when it is at least three deep or ends in a "99"
                    // see-all entry at depth two or more. Example: a search started from a product
                    // list reached at depth 3 returns to the depth-2 category list.
                    if (currentCategoryIds.Count >= 3 || (currentCategoryIds.Count >= 2 && currentCategoryIds[currentCategoryIds.Count - 1].ToString().StartsWith("99")))
                    {
                        currentCategoryIds.RemoveAt(currentCategoryIds.Count - 1);
                        currentCategoryIdsCadena.RemoveAt(currentCategoryIdsCadena.Count - 1);
                    }
                }

                SetCategoriesAndProducts();
                return false;
            }

            // In category mode each back press removes one level. Once the stacks are empty the
            // method falls through to true.
            if (currentCategoryIds?.Count > 0)
            {
                currentCategoryIds.RemoveAt(currentCategoryIds.Count - 1);
                currentCategoryIdsCadena.RemoveAt(currentCategoryIdsCadena.Count - 1);
                SetCategoriesAndProducts();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores the same "no filter" values that SetView sets at start. Null lists count as
        /// unfiltered in SetCategoriesAndProducts.
        /// </summary>
        private void LimpiarFiltros()
        {
            selectedPriceFrom = int.MinValue;
            selectedPriceTo = int.MaxValue;
            selectedBrands = null;
            selectedColors = null;
            selectedFabrics = null;
            selectedSizes = null;
        }
        /// <summary>
        /// Called by the host activity on touch up. When the search box has focus and the touch was
        /// not on it, the keyboard is hidden and focus cleared; that focus loss then runs the
        /// revert logic in SearchEditText_FocusChange. Otherwise the listener's clicked flag is
        /// reset for the next touch.
        /// </summary>
        private void OnTouchUp()
        {
            if (searchEditText.HasFocus && !touchListener.GetClicked())
            {
                var inputMethodManager = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;

                if (inputMethodManager.IsAcceptingText)
                {
                    // The window token is taken from the activity's focused view, which is the
                    // search box when this branch runs.
                    inputMethodManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                }

                Activity.RunOnUiThread(() => { searchEditText.ClearFocus(); });
            }
            else
            {
                touchListener.ResetClicked();
            }
        }

        private void OpenCart()
        {
            Intent intent = new Intent(Context, typeof(CartListActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Opens at the catalog and page last chosen. Choosing a page switches to catalog product
        /// mode and silently empties the search box. It clears filters and loads that page's
        /// products.
        /// </summary>
        private void OpenCatalogSearchDialog()
        {
            new CatalogDialog(Context, catalogId, catalogPage, (catalogId, catalogPage) =>
            {
                progressBarLinearLayout.Visibility = ViewStates.Visible;
                verCatalogo = true;
                this.catalogId = catalogId;
                this.catalogPage = catalogPage;
                searchEditText.TextChanged -= SearchEditText_TextChanged;
                searchEditText.Text = string.Empty;
                searchEditText.TextChanged += SearchEditText_TextChanged;
                verBusqueda = false;
                // Marks the emptying as intended, so a later focus loss does not restore the old
                // search text.
                limpiarBusqueda = true;

                LimpiarFiltros();
                productsCategoryId = CatalogController.GetProductosPorCatalagoPagina(catalogId, catalogPage);
                SetCategoriesAndProducts();
            });
        }

        /// <summary>
        /// The cached product list goes through a static property rather than the intent. The
        /// current selections go as extras so the filter screen starts from them, and null lists
        /// travel as null arrays. Results return through OnActivityResult under filterRequestCode.
        /// </summary>
        private void OpenFilterDialog()
        {
            Intent intent = new Intent(Context, typeof(ProductFiltersActivity));
            ProductFiltersActivity.Productos = listaProductos;
            intent.PutExtra(ProductFiltersActivity.ProductsCategoryIdExtra, productsCategoryId);
            intent.PutExtra(ProductFiltersActivity.BrandsExtra, selectedBrands?.ToArray());
            intent.PutExtra(ProductFiltersActivity.ColorsExtra, selectedColors?.ToArray());
            intent.PutExtra(ProductFiltersActivity.FabricsExtra, selectedFabrics?.ToArray());
            intent.PutExtra(ProductFiltersActivity.PriceToExtra, selectedPriceTo);
            intent.PutExtra(ProductFiltersActivity.PriceFromExtra, selectedPriceFrom);
            intent.PutExtra(ProductFiltersActivity.SizesExtra, selectedSizes?.ToArray());

            StartActivityForResult(intent, filterRequestCode);
        }

        private void OpenNotifications()
        {
            Intent intent = new Intent(Context, typeof(NotificationListActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// After the dialog closes, the checkbox is re-read from stored preferences. It is checked
        /// unless IsPriceForClients is true, including when no preferences are stored. On Aceptar
        /// in product mode the cached list is re-filtered, re-sorted and redrawn.
        /// </summary>
        private void OpenPricesDialog()
        {
            new PricesDialog(Context, (respuesta) =>
            {
                pricesCheckBox.Checked = UserPreferencesController.GetLocalData()?.IsPriceForClients != true;

                if (respuesta == RespuestaDialogoConfirmacionEnum.Aceptar && ShowProducts)
                {
                    SetCategoriesAndProducts(false);
                    productAdapter.NotifyDataSetChanged();
                }
            });
        }

        private void OpenProductWithId(long id)
        {
            Intent intent = new Intent(Context, typeof(ProductDetailsActivity));
            intent.PutExtra(ProductDetailsActivity.ProductIdExtra, id);
            StartActivity(intent);
        }

        /// <summary>
        /// The dialog starts from the current choice. In product mode the list is re-sorted at
        /// once; in category mode the choice is only stored and applied on the next product load.
        /// </summary>
        private void OpenReorderDialog()
        {

            new ProductReorderDialog(Context, selectedResourceId, selectedResourceId =>
            {
                this.selectedResourceId = selectedResourceId;

                if (ShowProducts)
                {
                    OrdenarProductos(true);
                }
            });
        }

        /// <summary>
        /// Replaces the adapter list with a sorted copy, breaking ties by Nombre. Example: two
        /// products at the same price end up in name order. With true the adapter is set again to
        /// redraw; SetCategoriesAndProducts passes false because it sets the adapter itself right
        /// after.
        /// </summary>
        private void OrdenarProductos(bool actualizarLista)
        {
            if (productAdapter.List != null)
            {
                switch (selectedResourceId)
                {
                    case Resource.Id.priceHighToLowRadioButton:
                        productAdapter.List = productAdapter.List.OrderByDescending(p => p.AdjustedCurrentPrice).ThenBy(p => p.Nombre).ToList();
                        break;

                    case Resource.Id.priceLowToHighRadioButton:
                        productAdapter.List = productAdapter.List.OrderBy(p => p.AdjustedCurrentPrice).ThenBy(p => p.Nombre).ToList();
                        break;

                    case Resource.Id.mostVisitedRadioButton:
                        productAdapter.List = productAdapter.List.OrderByDescending(p => p.Visitas).ThenBy(p => p.Nombre).ToList();
                        break;
                }
                if (actualizarLista)
                {
                    productoRecyclerView.SetAdapter(productAdapter);
                }
            }
        }

        /// <summary>
        /// Loads every stored branch. When the session has no current branch, the first one becomes
        /// current and is saved. One adapter serves both dropdowns, so a row position in either
        /// maps to the same element of branches.
        /// </summary>
        private void SetBranches()
        {
            branches = BranchController.GetAllLocalData();

            if (userSession.CurrentBranch == null)
            {
                if (branches?.Count > 0)
                {
                    userSession.CurrentBranch = branches[0];
                    userSession.SaveLocal();
                }
            }
            ArrayAdapter<string> branchesAdapter = new ArrayAdapter<string>(Context, Resource.Layout.dropdown_row, branches.ConvertAll(item => item.Nombre));
            storeAutoComplete.Adapter = branchesAdapter;
            storeProductoAutoComplete.Adapter = branchesAdapter;
            storeAutoComplete.SetText(userSession.CurrentBranch?.Nombre, false);
            storeProductoAutoComplete.SetText(userSession.CurrentBranch?.Nombre, false);
        }

        /// <summary>
        /// The badge shows the product count and is hidden when the count is zero or less. With no
        /// local cart the badge is left as it was and cart stays null, which blocks branch changes.
        /// </summary>
        private void SetCarrito()
        {
            cart = CartController.GetLocalData();
            if (cart != null)
            {
                long total = cart.TotalProducts;
                cartTextView.Text = total.ToString();
                cartTextView.SetGone(total <= 0);
            }
        }

        /// <summary>
        /// Both branches are posted to the UI thread because the count event may fire off it.
        /// </summary>
        private void SetNotificacionesBadge()
        {
            if (NotificationController.NotificacionesNoLeidas > 0)
            {
                Activity?.RunOnUiThread(() =>
                {
                    notificacionBadgeTextView.Visibility = ViewStates.Visible;
                    notificacionBadgeTextView.Text = NotificationController.NotificacionesNoLeidas.ToString();
                });
            }
            else
            {
                Activity?.RunOnUiThread(() => notificacionBadgeTextView.Visibility = ViewStates.Gone);
            }
        }

        /// <summary>
        /// Product mode: sets up headers and layout, loads products (or reuses listaProductos when
        /// loadProducts is false), applies filters, sorts and binds. Category mode: shows either
        /// the subcategories of the deepest tapped category or the main categories. Most callers do
        /// not await the returned task, so code after those calls runs before the product load
        /// finishes.
        /// </summary>
        private async Task SetCategoriesAndProducts(bool loadProducts = true)
        {
            if (ShowProducts)
            {
                progressBarLinearLayout.Visibility = ViewStates.Visible;
                adapter.List = new List<CategoryController>();
                resultsTextView.Text = string.Empty;
                // Placeholder text while loading. The real count replaces it after filtering.
                filterButton.Text = "Filtros (0)";

                backHeaderLayout.SetGone(false);
                productoRecyclerView.SetLayoutManager(new GridLayoutManager(Context, gridListToggleButton.Checked ? 1 : 2));
                titleImageView.SetGone(true);
                categoriaCoordinatorLayout.SetGone(true);
                productoCoordinatorLayout.SetGone(false);

                bool verTodos = false;

                // Header priority: favorites, then search (blank title), then catalog page, then
                // the category breadcrumb. The breadcrumb is ellipsized at the start so the
                // deepest names stay visible.
                if (showFavorites)
                {
                    sectionProductoTextView.Text = "Favoritos";
                    sectionProductoTextView.Ellipsize = TextUtils.TruncateAt.End;
                }
                else if (verBusqueda)
                {
                    sectionProductoTextView.Text = string.Empty;
                    sectionProductoTextView.Ellipsize = TextUtils.TruncateAt.End;
                }
                else if (verCatalogo)
                {
                    // Example: page 3 of a catalog named "Spring" gives "Pag. 3 Spring". A catalog
                    // not found gives "Pag. 3 ".
                    sectionProductoTextView.Text = "Pag. " + catalogPage + " " + CatalogController.GetCatalogoPorId(catalogId)?.Nombre;
                    sectionProductoTextView.Ellipsize = TextUtils.TruncateAt.End;
                }
                else
                {
                    List<string> categoryNames = new List<string>();
                    foreach (long id in currentCategoryIds)
                    {
                        categoryNames.Add(CategoryController.GetCatergoriaPorId(id)?.Nombre);
                    }

                    sectionProductoTextView.Text = string.Join(" › ", categoryNames);
                    sectionProductoTextView.Ellipsize = TextUtils.TruncateAt.Start;
                    // True when the deepest category is a "99" see-all entry. It is passed to
                    // GetProductosIdAsync along with the id string.
                    verTodos = currentCategoryIds.Count > 0 && currentCategoryIds[currentCategoryIds.Count - 1].ToString().StartsWith("99");
                }

                // The price range counts as one filter, and every selected brand, color, fabric
                // and size adds one. Example: a price range plus two brands and one size shows 4.
                int totalFilters = 0;

                if (selectedPriceFrom != int.MinValue || selectedPriceTo != int.MaxValue)
                    totalFilters += 1;

                totalFilters += selectedBrands?.Count ?? 0;
                totalFilters += selectedColors?.Count ?? 0;
                totalFilters += selectedFabrics?.Count ?? 0;
                totalFilters += selectedSizes?.Count ?? 0;

                List<ProductController> filteredList = new List<ProductController>();
                if (loadProducts)
                {
                    // Favorites come from the local wishlist and ignore productsCategoryId.
                    listaProductos = showFavorites ? await ProductController.GetAllLocalDataInWishlist() : await ProductController.GetProductosIdAsync(productsCategoryId, verTodos);
                }
                string busqueda = searchEditText.Text;

                // All active filters must match. The price must lie strictly between the bounds,
                // brand, color and fabric must be among the selections, and at least one of the
                // item's sizes must be selected. Example: selected sizes M and L with item sizes S
                // and M pass. An empty or null selection lets every item through for that
                // attribute.
                listaProductos.ForEach(item =>
                {
                    if (item.AdjustedCurrentPrice > selectedPriceFrom && item.AdjustedCurrentPrice < selectedPriceTo)
                    {
                        if ((selectedBrands?.Count ?? 0) == 0 || selectedBrands.Contains(item.Marca))
                        {
                            if ((selectedColors?.Count ?? 0) == 0 || selectedColors.Contains(item.Color))
                            {
                                if ((selectedFabrics?.Count ?? 0) == 0 || selectedFabrics.Contains(item.Acabado))
                                {
                                    if ((selectedSizes?.Count ?? 0) == 0 || selectedSizes.Intersect(item.Tallas).Any())
                                    {
                                        filteredList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                });

                // Enabled from the unfiltered count, so the user can still reopen the filters when
                // the current selection removes every product.
                filterButton.Enabled = listaProductos.Count > 0;
                filterButton.Text = GetString(Resource.String.filters_button, totalFilters);
                filterButton.SetTextColor(totalFilters > 0 ? Color.LimeGreen : Context.GetColorFromAttribute(Android.Resource.Attribute.TextColorPrimary));
                resultsTextView.Text = Resources.GetQuantityString(Resource.Plurals.results_count, filteredList.Count, filteredList.Count);
                // A fresh list is filled and sorted without redrawing (false), because the
                // adapters are set again just below.
                productAdapter.List = new List<ProductController>();
                productAdapter.List.AddRange(filteredList);
                OrdenarProductos(false);

                // In product mode the category adapter is emptied, so the hidden category list
                // holds no stale items.
                adapter.List = new List<CategoryController>();

                recyclerView.SetAdapter(adapter);
                productoRecyclerView.SetAdapter(productAdapter);
                progressBarLinearLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                // Below the root: a single-column list of the subcategories of the deepest tapped
                // category, under a breadcrumb. At the root: the main categories in two columns
                // under the title image, with the back header hidden.
                productoCoordinatorLayout.SetGone(true);
                categoriaCoordinatorLayout.SetGone(false);
                if (currentCategoryIds?.Count > 0)
                {
                    backHeaderLayout.SetGone(false);
                    recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

                    sectionLayout.SetGone(false);
                    titleImageView.SetGone(true);
                    List<string> categoryNames = new List<string>();

                    foreach (long id in currentCategoryIds)
                    {
                        categoryNames.Add(CategoryController.GetCatergoriaPorId(id)?.Nombre);
                    }

                    sectionTextView.Text = string.Join(" › ", categoryNames);

                    adapter.List = CategoryController.GetCategoriaPorCategoria(currentCategoryIdsCadena[currentCategoryIdsCadena.Count - 1]);
                }
                else
                {
                    backHeaderLayout.SetGone(true);
                    recyclerView.SetLayoutManager(new GridLayoutManager(Context, 2));

                    sectionLayout.SetGone(true);
                    titleImageView.SetGone(false);
                    sectionTextView.Text = string.Empty;
                    adapter.List = CategoryController.GetCategoriasPrincipales();
                }

                recyclerView.SetAdapter(adapter);
            }
        }

        /// <summary>
        /// Runs on sync completion. It posts to the UI thread before ControlarMensajeSincronizar
        /// touches any views.
        /// </summary>
        private void SincronizacionBucketsSecundariosTerminados(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() =>
            {
                ControlarMensajeSincronizar();
            });
        }

        /// <summary>
        /// Order matters: state and adapters first, then view lookups, the session branch fallback,
        /// configuration, handler wiring, and finally the first load. The product adapter's
        /// view-type lambda reads gridListToggleButton, which is found later; that is fine because
        /// the lambda runs only when items are bound.
        /// </summary>
        private View SetView(LayoutInflater inflater, ViewGroup container)
        {
            userSession = UserSessionController.GetLocalData();
            currentCategoryIds = new List<long>();
            currentCategoryIdsCadena = new List<string>();
            selectedPriceFrom = int.MinValue;
            selectedPriceTo = int.MaxValue;
            // Favorites mode is read from the host activity's intent.
            showFavorites = Activity?.Intent?.GetBooleanExtra(ProductListActivity.ShowFavoritesExtra, false) ?? false;


            adapter = new SimpleRecyclerViewAdapter<CategoryController>(
                Resource.Layout.item_category_main,
                Resource.Layout.item_category
            )
            {
                GetItemViewTypeFor = (item, position) => item.CategoryId < CategoryController.GetIdMaximoCategoriasPrincipales() ? 0 : 1,
                OnItem = (item, viewItem, position) =>
                {
                    // View type 0 (item_category_main) is used for CategoryId below
                    // GetIdMaximoCategoriasPrincipales, and 1 (item_category) otherwise. Only the
                    // second layout has its title text set here.
                    ImageView itemImageView = viewItem.FindViewById<ImageView>(Resource.Id.categoryImageView);
                    if (item.CategoryId >= CategoryController.GetIdMaximoCategoriasPrincipales())
                    {
                        TextView itemTextView = viewItem.FindViewById<TextView>(Resource.Id.titleTextView);
                        itemTextView.Text = item.Nombre;
                    }
                    // The placeholder is set before loading, so a recycled view does not show the
                    // previous category's image while the new one arrives.
                    itemImageView.SetImageResource(Resource.Drawable.placeholder);

                    // Remote image, cached for 30 minutes and downsampled to 180 dp before
                    // display.
                    ImageService.Instance.LoadUrl(item.ImageUrl, TimeSpan.FromMinutes(30)).DownSampleInDip(180).Into(itemImageView);

                    // Removing before adding leaves exactly one Click subscription on views the
                    // RecyclerView reuses.
                    viewItem.Click -= ViewItem_Click;
                    viewItem.Click += ViewItem_Click;
                },
            };

            productAdapter = new SimpleRecyclerViewAdapter<ProductController>(
                Resource.Layout.item_product_row,
                Resource.Layout.item_product_tile
            )
            {
                GetItemViewTypeFor = (item, position) => gridListToggleButton.Checked ? 0 : 1,
                OnItem = (item, viewItem, position) =>
                {
                    // Binds one product row or tile. The same views are reused across items, so
                    // every field is set on each bind.
                    View itemPromotionSection = viewItem.FindViewById(Resource.Id.saleSectionLayout);
                    CheckBox itemFavoriteCheckBox = viewItem.FindViewById<CheckBox>(Resource.Id.favoriteCheckBox);
                    ImageView itemImageView = viewItem.FindViewById<ImageView>(Resource.Id.productImageView);
                    TextView itemCodeTextView = viewItem.FindViewById<TextView>(Resource.Id.itemCodeTextView);
                    TextView itemPriceOriginalTextView = viewItem.FindViewById<TextView>(Resource.Id.originalPriceTextView);
                    TextView itemPriceCurrentTextView = viewItem.FindViewById<TextView>(Resource.Id.priceTextView);
                    TextView itemTextView = viewItem.FindViewById<TextView>(Resource.Id.titleTextView);

                    // Detached while Checked is set from the data and reattached at the end.
                    // Otherwise binding would fire FavoriteCheckBox_CheckedChange and write a
                    // wishlist change the user never made.
                    itemFavoriteCheckBox.CheckedChange -= FavoriteCheckBox_CheckedChange;
                    itemCodeTextView.Text = item.Codigo?.ToString();
                    itemFavoriteCheckBox.Checked = item.Wishlist;
                    // FavoriteCheckBox_CheckedChange reads the product id from this Tag.
                    itemFavoriteCheckBox.Tag = item.Id;
                    // The original price is shown only for sale items. The strike-through flag is
                    // OR-ed in on every bind and never removed.
                    itemPriceOriginalTextView.Text = item.IsOnSale ? item.AdjustedOriginalPrice.ToString("C") : string.Empty;
                    itemPriceOriginalTextView.PaintFlags |= PaintFlags.StrikeThruText;
                    itemPriceCurrentTextView.Text = item.AdjustedCurrentPrice.ToString("C");
                    itemTextView.Text = item.Nombre;

                    itemPromotionSection.SetGone(!item.IsOnSale);

                    itemImageView.SetImageResource(Resource.Drawable.placeholder);

                    // Items with no thumbnail keep the placeholder. Load errors are written to the
                    // console only.
                    if (!string.IsNullOrEmpty(item.Thumbnail))
                    {
                        ImageService.Instance.LoadUrl(item.Thumbnail).DownSample(180).Error(System.Console.WriteLine).Into(itemImageView);
                    }

                    itemFavoriteCheckBox.CheckedChange += FavoriteCheckBox_CheckedChange;
                    viewItem.Click -= ViewItem_Click;
                    viewItem.Click += ViewItem_Click;
                },
            };

            View view = inflater.Inflate(Resource.Layout.fragment_product_list, container, false);
            View cartButton = view.FindViewById(Resource.Id.cartButton);
            View notificationsButton = view.FindViewById(Resource.Id.notificationsButton);
            View reorderButton = view.FindViewById(Resource.Id.reorderButton);
            View scrollTopButton = view.FindViewById(Resource.Id.scrollTopButton);

            backHeaderLayout = view.FindViewById(Resource.Id.backHeaderLayout);
            View backIconButton = view.FindViewById(Resource.Id.backIconButton);
            catalogSearchButton = view.FindViewById<ImageButton>(Resource.Id.catalogSearchButton);
            productsMenuLayout = view.FindViewById(Resource.Id.productsMenuLayout);
            searchHelperLayout = view.FindViewById(Resource.Id.searchHelperLayout);
            seeAllButton = view.FindViewById(Resource.Id.seeAllButton);
            sectionLayout = view.FindViewById(Resource.Id.sectionLayout);
            titleImageView = view.FindViewById(Resource.Id.titleImageView);

            storeAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.storeAutoComplete);
            storeProductoAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.storeProductoAutoComplete);
            filterButton = view.FindViewById<Button>(Resource.Id.filterButton);
            pricesCheckBox = view.FindViewById<CheckBox>(Resource.Id.pricesCheckBox);
            searchEditText = view.FindViewById<EditText>(Resource.Id.searchEditText);
            gridListToggleButton = view.FindViewById<ToggleButton>(Resource.Id.gridListToggleButton);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            productoRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.productoRecyclerView);
            swipeProductoRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeProductoRefreshLayout);
            swipeCategoriaRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeCategoriaRefreshLayout);
            cartTextView = view.FindViewById<TextView>(Resource.Id.cartTextView);
            resultsTextView = view.FindViewById<TextView>(Resource.Id.resultsTextView);
            sectionTextView = view.FindViewById<TextView>(Resource.Id.sectionTextView);
            sectionProductoTextView = view.FindViewById<TextView>(Resource.Id.sectionProductoTextView);
            separadorBuscarView = view.FindViewById<View>(Resource.Id.separadorBuscarView);
            searchHelperTextView = view.FindViewById<TextView>(Resource.Id.searchHelperTextView);
            progressBarLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.progressBarLinearLayout);
            notificacionBadgeTextView = view.FindViewById<TextView>(Resource.Id.notificationBadgeTextView);
            categoriaCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.categoriaCoordinatorLayout);
            productoCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.productoCoordinatorLayout);
            buscarImageView = view.FindViewById<ImageView>(Resource.Id.buscarImageView);
            cancelarBusquedaImageView = view.FindViewById<ImageView>(Resource.Id.cancelarBusquedaImageView);
            sincronizandoLayout = view.FindViewById<LinearLayout>(Resource.Id.sincronizandoLayout);
            cargandoSincronizadorLayout = view.FindViewById<LinearLayout>(Resource.Id.cargandoSincronizadorLayout);
            sinConexionSincronizadorLayout = view.FindViewById<LinearLayout>(Resource.Id.sinConexionSincronizadorLayout);
            sinConexionSincronizadorTextView = view.FindViewById<TextView>(Resource.Id.sinConexionSincronizadorTextView);
            cargandoSincronizadorTextView = view.FindViewById<TextView>(Resource.Id.cargandoSincronizadorTextView);

            // The loading overlay starts hidden. Only product loads and branch changes show it.
            progressBarLinearLayout.Visibility = ViewStates.Gone;

            // With no current branch, the session falls back to the default branch. SetBranches
            // later falls back to the first stored branch if that is also null.
            if (userSession.CurrentBranch == null)
            {
                userSession.CurrentBranch = userSession?.DefaultBranch;
                userSession.SaveLocal();
            }

            mensajeSinConexion = ParametroController.GetParametroValor("SinConexion");
            // Same rule as in OpenPricesDialog: checked unless the stored preference is explicitly
            // true.
            pricesCheckBox.Checked = UserPreferencesController.GetLocalData()?.IsPriceForClients != true;
            recyclerView.SetAdapter(adapter);
            searchHelperLayout.SetGone(true);
            touchListener = new TouchListener();
            busquedaInicial = string.Empty;
            busquedaRealizada = false;

            GetConfiguracionMensaje();

            // A null input type blocks typing, so the branch fields work only as dropdown pickers.
            storeAutoComplete.InputType = Android.Text.InputTypes.Null;
            storeProductoAutoComplete.InputType = Android.Text.InputTypes.Null;

            // The offline notice is the two resource strings joined. Only the second part is
            // styled below.
            string offlineText = Resources.GetString(Resource.String.sync_offline);
            string retryText = Resources.GetString(Resource.String.sync_retry);
            string noticeText = offlineText + retryText;
            var spanString = new Android.Text.SpannableString(noticeText);


            // The spans cover only the second resource string, from offlineText.Length to the end.
            // That tail is the tappable part of the offline notice.
            spanString.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), offlineText.Length, noticeText.Length, 0);
            spanString.SetSpan(new RelativeSizeSpan(1.1f), offlineText.Length, noticeText.Length, 0);
            spanString.SetSpan(new UnderlineSpan(), offlineText.Length, noticeText.Length, 0);

            // The retry color resource is resolved against the current context before it is
            // wrapped in a span.
            var retryTextColor = new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.retry_text));
            spanString.SetSpan(new Android.Text.Style.ForegroundColorSpan(retryTextColor), offlineText.Length, noticeText.Length, 0);

            sinConexionSincronizadorTextView.SetText(spanString, Android.Widget.TextView.BufferType.Normal);

            backIconButton.Click += BackButton_Click;
            cartButton.Click += CartButton_Click;
            catalogSearchButton.Click += CatalogSearchButton_Click;
            filterButton.Click += FilterButton_Click;
            gridListToggleButton.CheckedChange += GridListToggleButton_CheckedChange;
            notificationsButton.Click += NotificationsButton_Click;
            pricesCheckBox.Click += PricesCheckBox_Click;
            reorderButton.Click += ReorderButton_Click;
            scrollTopButton.Click += ScrollTopButton_Click;
            searchEditText.FocusChange += SearchEditText_FocusChange;
            searchEditText.TextChanged += SearchEditText_TextChanged;
            seeAllButton.Click += SeeAllButton_Click;
            storeAutoComplete.ItemClick += StoreAutoComplete_ItemClick;
            storeProductoAutoComplete.ItemClick += StoreAutoComplete_ItemClick;
            swipeCategoriaRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            swipeProductoRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            searchEditText.EditorAction += SearchEditText_EditorAction;
            searchEditText.SetOnTouchListener(touchListener);
            buscarImageView.Click += BuscarImageView_Click;
            sinConexionSincronizadorTextView.Click += SinConexionSincronizadorTextView_Click;

            // These handlers are attached on every view creation and detached in OnDestroyView.
            NotificationController.ActualizarNumeroNotificaciones += actualizarNotificaciones = (s, o) =>
            {
                SetNotificacionesBadge();
            };

            // When product details changes a favorite, the matching cached product's flag is
            // updated. The adapter list is filled from the items of listaProductos, so a redraw
            // shows the new state. It is ignored in category mode or when the product is not
            // loaded.
            ProductDetailsActivity.CambioFavorito += cambioFavorito = (sender, e) =>
            {
                if (ShowProducts)
                {
                    var datos = (ProductoFavorito)sender;
                    var productoFavorito = listaProductos.Where(p => p.Id == datos.Id).FirstOrDefault();
                    if (productoFavorito != null)
                    {
                        productoFavorito.Wishlist = datos.Favorito;
                        productAdapter.NotifyDataSetChanged();
                    }
                }
            };

            // The first load runs after all handlers are wired. The dropdown text is set last by
            // SetBranches.
            SetNotificacionesBadge();
            CargarProductos();
            SetTextoAyuda();
            SetBranches();

            return view;
        }

        /// <summary>
        /// When connected, it starts the product, parcel-tracking and catalog syncs and swaps the
        /// offline notice for the loading banner. ControlarMensajeSincronizar resets the banner
        /// when a product sync event arrives.
        /// </summary>
        private void SinConexionSincronizadorTextView_Click(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                ProductController.Sincronizar();
                PaqueteriaRastreoController.Sincronizar();
                CatalogController.Sincronizar();
                cargandoSincronizadorLayout.SetGone(false);
                sinConexionSincronizadorLayout.SetGone(true);
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Fail, mensajeSinConexion, "OK", null);
            }
        }

        private void BuscarImageView_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Helper text shown under the focused search box, read from the TextoAyudaBuscar
        /// parameter.
        /// </summary>
        private void SetTextoAyuda()
        {
            searchHelperTextView.Text = ParametroController.GetParametroValor("TextoAyudaBuscar");
        }

        /// <summary>
        /// Called by the host when a branch is chosen elsewhere. It re-reads the saved session and
        /// updates only the dropdown text, without reloading products.
        /// </summary>
        private void TiendaSeleccionada()
        {
            userSession = UserSessionController.GetLocalData();
            storeAutoComplete.SetText(userSession.CurrentBranch?.Nombre, false);
            storeProductoAutoComplete.SetText(userSession.CurrentBranch?.Nombre, false);
        }

        /// <summary>
        /// Blocks the calling thread until the download completes. An empty response returns null,
        /// as does data that BitmapFactory cannot decode.
        /// </summary>
        private Android.Graphics.Bitmap GetImageBitmapFromUrl(string url)
        {
            Android.Graphics.Bitmap imageBitmap = null;

            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }

        /// <summary>
        /// The banner is hidden once the status is Sincronizado. The loading layout is always
        /// hidden here, and the offline notice shows only for Desconexion. The progress text needs
        /// a context for GetString, so it is skipped while the fragment is detached.
        /// </summary>
        private void ControlarMensajeSincronizar()
        {
            sincronizandoLayout.SetGone(Sincronizador.EstatusSync == EstatusSincronizadorEnum.Sincronizado);
            cargandoSincronizadorLayout.SetGone(true);
            sinConexionSincronizadorLayout.SetGone(!(Sincronizador.EstatusSync == EstatusSincronizadorEnum.Desconexion));
            if (Context != null)
            {
                cargandoSincronizadorTextView.Text = GetString(Resource.String.sync_progress, Sincronizador.GetPorcentajeProductoSync());
            }
        }
    }
}
