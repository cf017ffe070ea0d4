/*
 * Screen that shows the server cart and drives checkout. Every cart change is a CartController
 * request whose reply lands in Refresh, which redraws from the local cart and quotes shipping
 * again. Delivery fills the address spinner, then the couriers for that postal code, then the
 * shipping quote. Pickup fills the store spinner and checks whether the chosen store takes pickup.
 * Replies for an address or store that is no longer selected are dropped. Checkout first checks
 * stock for the chosen destination and offers to remove unavailable lines; only then is the order
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using FFImageLoading;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid.Dialogs;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// The server cart: its lines, quantities, coupons and totals, and the checkout (delivery with a
    /// courier or pickup at a store, payment type, invoice) that places the order.
    /// </summary>
    [Activity(Label = "CartListActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CartListActivity : AppCompatActivity
    {
        /// <summary>
        /// Payment types in the order of the carrito_formas_pago array.
        /// </summary>
        static readonly PaymentMethodEnum[] formasPago = { PaymentMethodEnum.Store, PaymentMethodEnum.Cash, PaymentMethodEnum.StoreCredit };

        /// <summary>
        /// Also used to turn a clicked row button back into its cart line.
        /// </summary>
        RecyclerView cartRecyclerView;
        /// <summary>
        /// Its List holds the lines on screen. LineOf, QuoteShipping and the unavailable-lines
        /// dialog all read it, so it must match the local cart.
        /// </summary>
        SimpleRecyclerViewAdapter<CartProductController> adapter;
        /// <summary>
        /// Holds the applied coupon codes.
        /// </summary>
        SimpleRecyclerViewAdapter<string> couponsAdapter;
        EditText couponEditText;
        RadioGroup shippingRadioGroup;
        Spinner addressSpinner, carrierSpinner, storeSpinner, paymentSpinner;
        CheckBox insuranceCheckBox, invoiceCheckBox;
        TextView storeInfoTextView;
        /// <summary>
        /// Overlay shown while a request runs; SetBusy toggles it.
        /// </summary>
        View progressBarLinearLayout;
        /// <summary>
        /// Backing lists for the spinners: a spinner position indexes the list of the same kind, so
        /// each list is replaced together with its spinner's adapter.
        /// </summary>
        List<AddressController> addresses = new List<AddressController>();
        List<PaqueteriaController> carriers = new List<PaqueteriaController>();
        List<BranchController> stores = new List<BranchController>();
        /// <summary>
        /// True only after the selected store was found to take pickup and its information arrived;
        /// checkout refuses pickup until then.
        /// </summary>
        bool storeTakesPickup;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_cart_list);

            cartRecyclerView = FindViewById<RecyclerView>(Resource.Id.cartRecyclerView);
            couponEditText = FindViewById<EditText>(Resource.Id.couponEditText);
            shippingRadioGroup = FindViewById<RadioGroup>(Resource.Id.shippingRadioGroup);
            addressSpinner = FindViewById<Spinner>(Resource.Id.addressSpinner);
            carrierSpinner = FindViewById<Spinner>(Resource.Id.carrierSpinner);
            storeSpinner = FindViewById<Spinner>(Resource.Id.storeSpinner);
            paymentSpinner = FindViewById<Spinner>(Resource.Id.paymentSpinner);
            insuranceCheckBox = FindViewById<CheckBox>(Resource.Id.insuranceCheckBox);
            invoiceCheckBox = FindViewById<CheckBox>(Resource.Id.invoiceCheckBox);
            storeInfoTextView = FindViewById<TextView>(Resource.Id.storeInfoTextView);
            progressBarLinearLayout = FindViewById(Resource.Id.progressBarLinearLayout);

            // Rows are reused, so each button handler is removed before being added to keep one
            // handler per button. The handlers find their line from the row's position, not from
            // item.
            adapter = new SimpleRecyclerViewAdapter<CartProductController>(Resource.Layout.row_cart_product)
            {
                OnItem = (item, view, position) =>
                {
                    ImageView imageView = view.FindViewById<ImageView>(Resource.Id.productImageView);
                    view.FindViewById<TextView>(Resource.Id.titleTextView).Text = item.Product?.Nombre;
                    view.FindViewById<TextView>(Resource.Id.sizeTextView).Text = GetString(Resource.String.carrito_talla, item.Size);
                    // A null line total shows as 0 in the current culture's currency format.
                    view.FindViewById<TextView>(Resource.Id.priceTextView).Text = item.TotalPrice.GetValueOrDefault().ToString("C");
                    view.FindViewById<TextView>(Resource.Id.quantityTextView).Text = item.Quantity.ToString();
                    if (!string.IsNullOrEmpty(item.Product?.Thumbnail))
                        ImageService.Instance.LoadUrl(item.Product.Thumbnail).DownSampleInDip(64).Into(imageView);

                    View decreaseButton = view.FindViewById(Resource.Id.decreaseButton);
                    View increaseButton = view.FindViewById(Resource.Id.increaseButton);
                    View removeButton = view.FindViewById(Resource.Id.removeButton);
                    decreaseButton.Click -= DecreaseButton_Click;
                    decreaseButton.Click += DecreaseButton_Click;
                    increaseButton.Click -= IncreaseButton_Click;
                    increaseButton.Click += IncreaseButton_Click;
                    removeButton.Click -= RemoveButton_Click;
                    removeButton.Click += RemoveButton_Click;
                }
            };
            cartRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            cartRecyclerView.SetAdapter(adapter);

            RecyclerView couponsRecyclerView = FindViewById<RecyclerView>(Resource.Id.couponsRecyclerView);
            couponsAdapter = new SimpleRecyclerViewAdapter<string>(Resource.Layout.row_cart_coupon)
            {
                OnItem = (cupon, view, position) =>
                {
                    view.FindViewById<TextView>(Resource.Id.couponTextView).Text = cupon;
                    View removeCouponButton = view.FindViewById(Resource.Id.removeCouponButton);
                    // The code travels on the button's Tag, which is how the shared handler knows
                    // which coupon to remove.
                    removeCouponButton.Tag = cupon;
                    removeCouponButton.Click -= RemoveCouponButton_Click;
                    removeCouponButton.Click += RemoveCouponButton_Click;
                }
            };
            couponsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            couponsRecyclerView.SetAdapter(couponsAdapter);

            FindViewById(Resource.Id.backButton).Click += (sender, e) => OnBackPressed();
            FindViewById(Resource.Id.applyCouponButton).Click += ApplyCouponButton_Click;
            FindViewById(Resource.Id.checkoutButton).Click += CheckoutButton_Click;
            shippingRadioGroup.CheckedChange += ShippingRadioGroup_CheckedChange;
            // Each address pick reloads the couriers, each courier or insurance change quotes
            // shipping again, and each store pick checks pickup.
            addressSpinner.ItemSelected += (sender, e) => LoadCarriers();
            carrierSpinner.ItemSelected += (sender, e) => QuoteShipping();
            insuranceCheckBox.CheckedChange += (sender, e) => QuoteShipping();
            storeSpinner.ItemSelected += (sender, e) => LoadStoreInformation();

            // The first Refresh arrives when LoadCart's requests finish.
            LoadCart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Logs a screen view each time the screen comes to the front.
            AppAnalytics.Instance.LogEvent(Firebase.Analytics.FirebaseAnalytics.Event.ScreenView, new Dictionary<object, object> {
                { Firebase.Analytics.FirebaseAnalytics.Param.ScreenClass, "CartList" },
                { Firebase.Analytics.FirebaseAnalytics.Param.ScreenName, "Cart" }
            });
        }

        /// <summary>
        /// With neither option checked, checkout asks for a shipping choice.
        /// </summary>
        bool IsDelivery => shippingRadioGroup.CheckedRadioButtonId == Resource.Id.deliveryRadioButton;

        bool IsPickup => shippingRadioGroup.CheckedRadioButtonId == Resource.Id.pickupRadioButton;

        /// <summary>
        /// Null when nothing is selected (position -1) or the position falls outside the current
        /// list.
        /// </summary>
        AddressController SelectedAddress => addressSpinner.SelectedItemPosition >= 0 && addressSpinner.SelectedItemPosition < addresses.Count ? addresses[addressSpinner.SelectedItemPosition] : null;

        PaqueteriaController SelectedCarrier => carrierSpinner.SelectedItemPosition >= 0 && carrierSpinner.SelectedItemPosition < carriers.Count ? carriers[carrierSpinner.SelectedItemPosition] : null;

        BranchController SelectedStore => storeSpinner.SelectedItemPosition >= 0 && storeSpinner.SelectedItemPosition < stores.Count ? stores[storeSpinner.SelectedItemPosition] : null;

        /// <summary>
        /// busy true calls SetGone(false), which shows the overlay.
        /// </summary>
        void SetBusy(bool busy) => progressBarLinearLayout.SetGone(!busy);

        /// <summary>
        /// A member who hasn't bought yet gets the first-purchase items first; then the cart comes
        /// with the store credit and the applied coupons.
        /// </summary>
        void LoadCart()
        {
            SetBusy(true);
            UserSessionController session = UserSessionController.GetLocalData();
            // The full cart request is GetCarritoRemote(true, false), and its reply goes to
            // Refresh, which ends the busy state.
            CartController.Callback loadFull = (requestStatus, message) => CartController.GetCarritoRemote(true, false, Refresh);
            if (session != null && !session.PrimeraCompraRealizada)
            {
                // The full cart is loaded whatever this first-purchase request returns; only its
                // message is shown.
                CartController.GetCarritoRemote(false, true, (requestStatus, message) =>
                {
                    if (!string.IsNullOrEmpty(message))
                        RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Long).Show());
                    loadFull(requestStatus, message);
                });
            }
            else
            {
                // With no session, or after a first purchase, the full cart is loaded directly.
                loadFull(RequestStatusEnum.Success, null);
            }
        }

        /// <summary>
        /// Shows the local cart after a server reply; a failed reply is told first. The shipping
        /// cost is quoted again, since a new cart comes without it.
        /// </summary>
        void Refresh(RequestStatusEnum requestStatus, string message) => RunOnUiThread(() =>
        {
            SetBusy(false);
            // A success shows no alert; any other status shows one titled by its kind.
            if (requestStatus != RequestStatusEnum.Success)
                AppAlertDialog.ShowSimpleAlert(this, requestStatus, message);
            ShowCart();
            // QuoteShipping returns at once unless delivery is chosen and an address, a courier
            // and cart lines are all present.
            QuoteShipping();
        });

        void ShowCart()
        {
            CartController cart = CartController.GetLocalData();
            // A missing local cart shows as empty.
            List<CartProductController> lines = cart?.Productos ?? new List<CartProductController>();
            adapter.List = lines;
            adapter.NotifyDataSetChanged();
            couponsAdapter.List = CartController.Cupones?.ToList() ?? new List<string>();
            couponsAdapter.NotifyDataSetChanged();
            // An empty cart hides checkout and shows the empty text; any line does the reverse.
            FindViewById(Resource.Id.emptyTextView).SetGone(lines.Count > 0);
            FindViewById(Resource.Id.checkoutLayout).SetGone(lines.Count == 0);
            ShowTotals();
        }

        void ShowTotals()
        {
            CartController cart = CartController.GetLocalData();
            // Every total falls back to 0 when there is no local cart.
            FindViewById<TextView>(Resource.Id.subtotalTextView).Text = GetString(Resource.String.carrito_subtotal, (cart?.SubtotalPrice ?? 0).ToString("C"));
            FindViewById<TextView>(Resource.Id.discountTextView).Text = GetString(Resource.String.carrito_descuento, (cart?.TotalDiscount ?? 0).ToString("C"));
            FindViewById<TextView>(Resource.Id.shippingTextView).Text = GetString(Resource.String.carrito_envio, (cart?.ShipmentPrice ?? 0).ToString("C"));
            FindViewById<TextView>(Resource.Id.insuranceTextView).Text = GetString(Resource.String.carrito_seguro_importe, (cart?.ShipmentInsurancePrice ?? 0).ToString("C"));
            FindViewById<TextView>(Resource.Id.totalTextView).Text = GetString(Resource.String.carrito_total, (cart?.TotalPrice ?? 0).ToString("C"));
            // The store credit comes from SaldoFavorController, not from the cart.
            FindViewById<TextView>(Resource.Id.creditTextView).Text = GetString(Resource.String.carrito_saldo, SaldoFavorController.SaldoTotal.ToString("C"));
        }

        /// <summary>
        /// The row's position in the recycler view picks the line from the adapter's list, so that
        /// list must be the one the rows were bound to.
        /// </summary>
        CartProductController LineOf(View view) => adapter.List[view.GetAdapterPositionInRecyclerView(cartRecyclerView)];

        void ChangeQuantity(View view, long change)
        {
            CartProductController line = LineOf(view);
            // The minus button can't take a line below 1: e.g. quantity 1 with change -1 gives 0,
            // and nothing is sent, so removal goes through its own button.
            if (line.Quantity + change < 1)
                return;
            SetBusy(true);
            // Only the item id and the new quantity are sent; Refresh then redraws from the local
            // cart.
            CartController.AgregarEditarProductoRemote(new CartProductController { CommerceItemId = line.CommerceItemId, Quantity = line.Quantity + change }, false, Refresh);
        }

        void DecreaseButton_Click(object sender, EventArgs e) => ChangeQuantity((View)sender, -1);

        void IncreaseButton_Click(object sender, EventArgs e) => ChangeQuantity((View)sender, 1);

        void RemoveButton_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            // The line is removed by its commerce item id.
            CartController.EliminarProductoRemote(LineOf((View)sender).CommerceItemId, Refresh);
        }

        /// <summary>
        /// After a coupon goes on or off, the applied coupons are read again before showing.
        /// </summary>
        void CouponChanged(RequestStatusEnum requestStatus, string message)
        {
            // A failed change goes straight to Refresh; the coupons are read again only after a
            // success.
            if (requestStatus != RequestStatusEnum.Success)
            {
                Refresh(requestStatus, message);
                return;
            }
            // GetCupones's reply then goes to Refresh, which ends the busy state and redraws.
            CartController.GetCupones(Refresh);
        }

        void ApplyCouponButton_Click(object sender, EventArgs e)
        {
            string cupon = couponEditText.Text?.Trim();
            // A blank or whitespace-only code is refused here without a request.
            if (string.IsNullOrEmpty(cupon))
            {
                Toast.MakeText(this, Resource.String.carrito_falta_cupon, ToastLength.Short).Show();
                return;
            }
            SetBusy(true);
            CartController.AgregarCupon(cupon, (requestStatus, message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                    RunOnUiThread(() => couponEditText.Text = string.Empty);
                CouponChanged(requestStatus, message);
            });
        }

        void RemoveCouponButton_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            // The code comes from the Tag set when the row was bound.
            CartController.EliminarCupon((string)((View)sender).Tag, CouponChanged);
        }

        void ShippingRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // Only the section of the checked option is visible.
            FindViewById(Resource.Id.deliveryLayout).SetGone(!IsDelivery);
            FindViewById(Resource.Id.pickupLayout).SetGone(!IsPickup);
            if (IsDelivery)
            {
                SetBusy(true);
                // Addresses are fetched again each time delivery is checked.
                AddressController.GetRemoteDataForUser(UserSessionController.GetLocalData().ProfileId, (requestStatus, message) => RunOnUiThread(() =>
                {
                    SetBusy(false);
                    addresses = AddressController.GetAllLocalData();
                    if (addresses.Count == 0)
                        Toast.MakeText(this, Resource.String.carrito_sin_direcciones, ToastLength.Long).Show();
                    // Each entry reads nickname, colon, then the address with its line breaks
                    // turned into commas; e.g. "Home" with "Street 1\nCity" shows as "Home: Street
                    // 1, City".
                    addressSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_row, addresses.Select(a => a.AddressNickName + ": " + a.FullAddress.Replace("\n", ", ")).ToList());
                    // The same address again still needs its couriers.
                    LoadCarriers();
                }));
            }
            else
            {
                // Stores come from the local branch table only.
                stores = BranchController.GetAllLocalData();
                long? defaultStore = UserSessionController.GetLocalData().DefaultBranchId;
                storeSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_row, stores.Select(s => s.Nombre).ToList());
                // The member's default store is preselected; FindIndex gives -1 when it isn't
                // listed, and Math.Max turns that into the first store.
                storeSpinner.SetSelection(Math.Max(0, stores.FindIndex(s => s.Id == defaultStore)));
                LoadStoreInformation();
                // Pickup has no shipping: the cart comes again without it.
                SetBusy(true);
                CartController.GetCarritoRemote(true, false, Refresh);
            }
        }

        void LoadCarriers()
        {
            AddressController address = SelectedAddress;
            // Couriers are cleared first, so a courier of the previous address can't be chosen or
            // quoted while the new list loads.
            carriers = new List<PaqueteriaController>();
            carrierSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_row, new List<string>());
            if (address == null)
                return;
            SetBusy(true);
            // Couriers are looked up by the address's postal code.
            PaqueteriaController.GetPaqueriaRemote(address.PostalCode, (requestStatus, message) => RunOnUiThread(() =>
            {
                SetBusy(false);
                // A reply for an address that is no longer selected is dropped; the request for
                // the current address fills the spinner.
                if (SelectedAddress != address)
                    return;
                if (requestStatus != RequestStatusEnum.Success)
                    AppAlertDialog.ShowSimpleAlert(this, requestStatus, message);
                // Read from the local table even after a failure, so whatever couriers are stored
                // are shown.
                carriers = PaqueteriaController.GetAllLocalData();
                carrierSpinner.Adapter = new ArrayAdapter<string>(this, Resource.Layout.dropdown_row, carriers.Select(c => c.CarrierName).ToList());
            }));
        }

        void QuoteShipping()
        {
            AddressController address = SelectedAddress;
            PaqueteriaController carrier = SelectedCarrier;
            // There is nothing to quote for pickup, with a selection missing, or with an empty
            // cart.
            if (!IsDelivery || address == null || carrier == null || adapter.List.Count == 0)
                return;
            SetBusy(true);
            // Insurance follows the checkbox; after the reply the totals are redrawn from the
            // local cart.
            CartController.GetCostoEnvio(carrier.Id, address.AddressId, insuranceCheckBox.Checked, string.Empty, (requestStatus, message) => RunOnUiThread(() =>
            {
                SetBusy(false);
                if (requestStatus != RequestStatusEnum.Success)
                    AppAlertDialog.ShowSimpleAlert(this, requestStatus, message);
                ShowTotals();
            }));
        }

        void LoadStoreInformation()
        {
            BranchController store = SelectedStore;
            // Reset before the check, so checkout refuses pickup until this store's answer
            // arrives.
            storeTakesPickup = false;
            storeInfoTextView.Text = string.Empty;
            if (store == null)
                return;
            // First asks whether the store takes pickup, by name; only then is its information
            // asked, by id.
            BranchController.GetTiendaPickUp(store.Nombre, (found, requestStatus, message) =>
            {
                if (!found)
                {
                    RunOnUiThread(() =>
                    {
                        // Success with found false means the store doesn't take pickup, while a
                        // failure shows the server's message. A reply for another store is
                        // ignored.
                        if (SelectedStore == store)
                            storeInfoTextView.Text = requestStatus == RequestStatusEnum.Success ? GetString(Resource.String.carrito_tienda_sin_pickup, store.Nombre) : message;
                    });
                    return;
                }
                CartController.GetCommunityStoreInformationRemote(store.Id.ToString(), (status, mensaje, info) => RunOnUiThread(() =>
                {
                    if (SelectedStore != store)
                        return;
                    storeTakesPickup = true;
                    // The non-empty parts among name, address, hours and phone, one per line.
                    storeInfoTextView.Text = string.Join("\n", new[] { info.Name, info.Address, info.Hours, info.PhoneNumber }.Where(s => !string.IsNullOrEmpty(s)));
                }));
            });
        }

        /// <summary>
        /// Checks the choices, then asks which lines can't be had where the order goes; those are
        /// offered for removal, otherwise the order is placed.
        /// </summary>
        void CheckoutButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> { { "sender", "CheckoutButton" } });

            // Each check stops checkout with a toast saying what is missing; pickup also needs the
            // store's pickup confirmation.
            if (!IsDelivery && !IsPickup)
            {
                Toast.MakeText(this, Resource.String.carrito_elige_envio, ToastLength.Short).Show();
                return;
            }
            if (IsDelivery && (SelectedAddress == null || SelectedCarrier == null))
            {
                Toast.MakeText(this, Resource.String.carrito_elige_direccion, ToastLength.Short).Show();
                return;
            }
            if (IsPickup && (SelectedStore == null || !storeTakesPickup))
            {
                Toast.MakeText(this, Resource.String.carrito_elige_tienda, ToastLength.Short).Show();
                return;
            }

            ShippingMethodEnum envio = IsDelivery ? ShippingMethodEnum.AddressShipping : ShippingMethodEnum.StorePickUp;
            SetBusy(true);
            // The store id and the address are sent only when selected. Afterwards ProductoAgotado
            // lists the lines that can't be had for that destination.
            CartController.GetProductosDisponibles(envio, SelectedStore?.Id.ToString(), SelectedAddress, (requestStatus, message) => RunOnUiThread(() =>
            {
                if (requestStatus != RequestStatusEnum.Success)
                {
                    Refresh(requestStatus, message);
                    return;
                }
                // Any unavailable line stops the order; once they are removed, checkout must be
                // pressed again.
                if (CartController.ProductoAgotado.Count > 0)
                {
                    SetBusy(false);
                    OfferRemoveUnavailable();
                    return;
                }
                // The busy state stays on through PlaceOrder, which ends it.
                PlaceOrder(envio);
            }));
        }

        void OfferRemoveUnavailable()
        {
            List<CartProductController> lines = adapter.List;
            // Unavailable entries are matched to the shown lines by commerce item id; an entry
            // with no matching line is left out of the message.
            string productos = string.Join("\n", CartController.ProductoAgotado.Select(p => lines.FirstOrDefault(l => l.CommerceItemId == p.CommerceItemId))
                .Where(l => l != null).Select(l => l.Product?.Nombre + ", " + GetString(Resource.String.carrito_talla, l.Size)));
            new ConfirmacionDialog(this, new DialogoConfirmarConfiguracion
            {
                Titulo = GetString(Resource.String.carrito_agotados_titulo),
                Mensaje = GetString(Resource.String.carrito_agotados, productos),
                TextoAceptar = GetString(Resource.String.carrito_agotados_quitar),
            }, respuesta =>
            {
                // Cancel leaves the cart as it is.
                if (respuesta != RespuestaDialogoConfirmacionEnum.Aceptar)
                    return;
                SetBusy(true);
                CartController.RemoveProductoAgotado((requestStatus, message) =>
                {
                    // The removal's message is toasted and the cart redrawn as a success, whatever
                    // the outcome.
                    RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Short).Show());
                    Refresh(RequestStatusEnum.Success, null);
                });
            });
        }

        void PlaceOrder(ShippingMethodEnum envio)
        {
            CartController cart = CartController.GetLocalData();
            // The spinner position indexes formasPago; -1, with nothing selected, becomes the
            // first type.
            PaymentMethodEnum pago = formasPago[Math.Max(0, paymentSpinner.SelectedItemPosition)];
            // With store credit, the whole cart total is sent as the credit to use, written with a
            // dot decimal, e.g. 1234.5 goes as "1234.5"; other payment types send "0".
            string saldoFavor = pago == PaymentMethodEnum.StoreCredit ? cart.TotalPrice.ToString(CultureInfo.InvariantCulture) : "0";
            // Insurance counts only for delivery; the courier, address and store go as null when
            // none is selected.
            cart.RegistrarOrden(pago, envio, null, SelectedCarrier?.Id, SelectedAddress?.AddressId, IsDelivery && insuranceCheckBox.Checked,
                invoiceCheckBox.Checked, saldoFavor, SelectedStore?.Id.ToString(), (requestStatus, message) =>
                {
                    if (requestStatus != RequestStatusEnum.Success)
                    {
                        Refresh(requestStatus, message);
                        return;
                    }
                    // The member has bought now: no more first-purchase items in the cart.
                    UserSessionController session = UserSessionController.GetLocalData();
                    session.PrimeraCompraRealizada = true;
                    session.SaveLocal();
                    // The cart is fetched again so the local cart matches the server after the
                    // order; the success dialog is given Finish to close this screen.
                    CartController.GetCarritoRemote(true, false, (status, mensaje) => RunOnUiThread(() =>
                    {
                        SetBusy(false);
                        ShowCart();
                        new PurchaseSuccessDialog(this, GetString(Resource.String.compra_titulo), GetString(Resource.String.compra_mensaje), Finish);
                    }));
                });
        }
    }
}
