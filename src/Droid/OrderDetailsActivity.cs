/*
 * Shows one order's details as a scrolling list: the first row is a summary of status, payment,
 * shipping and bank references, and every later row is one of the order's products. The order is
 * read from the static OrderController.OrdenDetalle when OnCreate builds the view, and the screen
 * closes at once if it is absent. Header and summary buttons log an analytics event, then open
 * another screen, copy a code to the clipboard or start shipment tracking. Tracking either fetches
 * data behind a progress overlay or opens a browser. Each start refreshes the cart badge from
 * local cart data.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Data;
using Java.Lang;
using Garrino.Mobile.Controllers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FFImageLoading;
using System;
using Garrino.Mobile.Models;
using Android.Net;
using Android.App.Job;
using System.Collections.Generic;

namespace Garrino.Mobile.Droid {
	[Activity(Label = "OrderDetailsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class OrderDetailsActivity : AppCompatActivity {
		/// <summary>
		/// Set once in SetView from the static detail order; the click handlers read it later for
		/// codes, ids and the shipping company.
		/// </summary>
		Garrino.Mobile.Controllers.OrderController order;
		RecyclerView recyclerView;
		SimpleRecyclerViewAdapter<OrderProductController> adapter;
		TextView cartTextView;
		/// <summary>
		/// Overlay hidden at the end of SetView and shown only while a tracking request is pending.
		/// </summary>
		LinearLayout progressBarLinearLayout;

		public static string OrderIdExtra { get { return "OrderId"; } }

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_order_details);
			// SetView may call Finish and return early, so nothing after it in this method can
			// assume the view was set up.
			SetView();
		}

		protected override void OnStart() {
			base.OnStart();
			// Runs on every start, so the badge count is current again after returning from the
			// cart screen. If there is no local cart, the badge is left as it is. A count of zero
			// or less hides it.
			CartController cart = CartController.GetLocalData();
			if (cart != null) {
				long products = cart.TotalProducts;
				cartTextView.Text = products.ToString();
				cartTextView.SetGone(products <= 0);
			}
		}

		protected override void OnResume() {
			base.OnResume();
			// Logged on every resume, so coming back from another screen counts as a new screen
			// view.
			AppAnalytics.Instance.LogEvent(Firebase.Analytics.FirebaseAnalytics.Event.ScreenView, new Dictionary<object, object> {
					{ Firebase.Analytics.FirebaseAnalytics.Param.ScreenClass, "OrderDetails" },
					{ Firebase.Analytics.FirebaseAnalytics.Param.ScreenName, "Order details" }
				});
		}

		void BackButton_Click(object sender, EventArgs e) {
	    AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
	        {"sender", "BackButton"}
	    });

			// Clears the shared order before leaving, so a later open without a new order ends in
			// SetView's early Finish. Only this button clears it. A system back press does not go
			// through this handler.
			OrderController.OrdenDetalle = null;
			OnBackPressed();
		}

		void CartButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "CartButton"}
					});

			OpenCart();
		}

		void CopyPaymentCodeButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "CopyPaymentCodeButton"}
					});

			ClipboardManager clipboard = (ClipboardManager)GetSystemService(ClipboardService);
			// Replaces whatever the primary clip held before, then confirms with a short toast.
			clipboard.PrimaryClip = ClipData.NewPlainText("Payment code", order.PaymentCode);
			Toast.MakeText(this, "La referencia ha sido copiada al portapapeles.", ToastLength.Short).Show();
		}

		void CopyShippingCodeButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "CopyShippingCodeButton"}
					});

			ClipboardManager clipboard = (ClipboardManager)GetSystemService(ClipboardService);
			clipboard.PrimaryClip = ClipData.NewPlainText("Shipping code", order.ShippingCode);
			Toast.MakeText(this, "El código de envío ha sido copiado al portapapeles.", ToastLength.Short).Show();
		}

		void NotificationsButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
					  {"sender", "NotificationsButton"}
					});

			// The registration is sent without waiting for it: the notifications screen opens
			// straight away, and the callback's result is only written to the console.
			RegisterFuncionality((int)TipoFuncionalidadEnum.NotificationHistory);
			OpenNotifications();
		}


		void RegisterFuncionality(int funcionalityId) {
			FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId,
			new FuncionalityRegistryController.Callback((RequestStatusEnum requestStatus, string message) => {
				// Neither outcome affects the UI; success goes to standard output and any other
				// status goes to standard error.
				if (RequestStatusEnum.Success.Equals(requestStatus)) {
					System.Console.WriteLine("Register FuncionalityId: {0}. Success message: {1} ", funcionalityId, message);
				} else {
					System.Console.Error.WriteLine("Register Funcionality: {0}.Fail message: {1} ", funcionalityId, message);
				}
			}));
		}

		void RequestDevolutionButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "RequestDevolutionButton"}
					});

			OpenRequestReturn();
		}

		void ScrollTopButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "ScrollTopButton"}
					});

			recyclerView.SmoothScrollToPosition(0);
		}

		void SeePaymentDetailsButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "SeePaymentDetailsButton"}
					});

			OpenPurchaseDetails();
		}

		void TrackShippingButton_Click(object sender, EventArgs e) {
					AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
							{"sender", "TrackShippingButton"}
					});

			// With no connection, an alert using the text of the SinConexion parameter is shown
			// and nothing else happens.
			if (!CrossConnectivity.Current.IsConnected) {
				AppAlertDialog.ShowSimpleAlert(this, RequestStatusEnum.Error, ParametroController.GetParametroValor("SinConexion"), "OK");
				return;
			}
			OpenTrackShipping();
		}

		void ViewItem_Click(object sender, EventArgs e) {
			// Only product rows get this handler, so the position is at least 1 and never points
			// at the null summary placeholder at index 0.
			int position = (sender as View).GetAdapterPositionInRecyclerView(recyclerView);
			Console.WriteLine("Clicked on view item {0}", position);
			OrderProductController product = adapter.List[position];
			if (product != null) {
				OpenProductWithId(product.ProductId);
			}
		}

		void OpenCart() {
			Intent intent = new Intent(this, typeof(CartListActivity));
			StartActivity(intent);
		}

		void OpenNotifications() {
			Intent intent = new Intent(this, typeof(NotificationListActivity));
			StartActivity(intent);
		}

		void OpenProductWithId(long id) {
			Intent intent = new Intent(this, typeof(ProductDetailsActivity));
			intent.PutExtra(ProductDetailsActivity.ProductIdExtra, id);
			StartActivity(intent);
		}

		void OpenPurchaseDetails() {
			// The returned instance is not kept; the dialog is given no extra argument.
			new PurchaseDetailsDialog(this, null);
		}

		void OpenRequestReturn() {
			Intent intent = new Intent(this, typeof(ReturnListActivity));
			// A missing order id is passed as 0.
			intent.PutExtra(ReturnListActivity.OrderIdExtra, order.Id.GetValueOrDefault());
			StartActivity(intent);
		}

		void OpenTrackShipping() {
			if (!CrossConnectivity.Current.IsConnected) {
				AppAlertDialog.ShowSimpleAlert(this, RequestStatusEnum.Error, ParametroController.GetParametroValor("SinConexion"), "OK");
				return;
			}
			// The shipping company name selects how tracking works. A known company has a Tipo,
			// compared in lowercase. An unknown or unset company falls back to a general link.
			PaqueteriaRastreoController paqueteria = PaqueteriaRastreoController.GetPaqueteriaPorNombre(order.ShippingCompany);
			if (paqueteria != null) {
				switch (paqueteria.Tipo.ToLower()) {
					// rastreo sends a one-element list holding this order's shipping code. The
					// overlay stays up until the callback runs. The callback then shows the
					// tracking dialog or an alert with the returned message, and hides the overlay
					// in both cases.
					case "rastreo": {
							List<string> guias = new List<string>();
							guias.Add(order.ShippingCode);
							progressBarLinearLayout.Visibility = ViewStates.Visible;
							OrderController.GetRastreoEstafeta(guias, new OrderController.Callback((RequestStatusEnum requestStatus, string message) => {
								if (RequestStatusEnum.Success.Equals(requestStatus)) {
									new ShippingTrackDialog(this, null);
								} else {
									AppAlertDialog.ShowSimpleAlert(this, requestStatus, message, "OK");
								}
								progressBarLinearLayout.Visibility = ViewStates.Gone;
							}));
							break;
						}
					// The company's link is a template. For example, track/{numeroGuia} with
					// shipping code ABC123 opens track/ABC123. A Tipo other than rastreo or enlace
					// does nothing.
					case "enlace": {
							string link = paqueteria.Enlace.Replace("{numeroGuia}", order.ShippingCode);
							Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
							StartActivity(browserIntent);
							break;
						}
				}
			} else {
				// The OtrasPaqueterias parameter supplies the link for companies without an entry.
				// When it is null or empty, a fixed default address is used.
				string link = ParametroController.GetParametroValor("OtrasPaqueterias");
				link = string.IsNullOrEmpty(link) ? "https://garrino.example" : link;
				Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));
				StartActivity(browserIntent);
			}
		}

		void SetView() {
			// Data
			order = OrderController.OrdenDetalle;

			// Without an order the activity shows a toast and finishes. The return skips adapter
			// and button setup, so no handler is wired.
			if (order == null) {
				Toast.MakeText(this, string.Format("Orden no disponible ({0})", order), ToastLength.Short).Show();
				Finish();
				return;
			}

			adapter = new SimpleRecyclerViewAdapter<OrderProductController>(Resource.Layout.row_order_product_summary, Resource.Layout.row_order_product) {
				GetItemViewTypeFor = (OrderProductController item, int position) => {
					// The summary row at position 0 gets type 0 and every product row gets type 1.
					return (position > 0) ? 1 : 0;
				},
				OnItem = ((OrderProductController item, View viewItem, int position) => {
					if (position > 0) {
						ImageView imageView = viewItem.FindViewById<ImageView>(Resource.Id.productImageView);
						TextView codeTextView = viewItem.FindViewById<TextView>(Resource.Id.codeTextView);
						TextView priceTextView = viewItem.FindViewById<TextView>(Resource.Id.priceTextView);
						TextView unitsTextView = viewItem.FindViewById<TextView>(Resource.Id.unitsTextView);
						TextView sizeTextView = viewItem.FindViewById<TextView>(Resource.Id.sizeTextView);
						TextView titleTextView = viewItem.FindViewById<TextView>(Resource.Id.titleTextView);

						codeTextView.Text = item?.Codigo.ToString();
						priceTextView.Text = item?.PrecioTotal.ToString("C");
						unitsTextView.Text = GetString(Resource.String.order_details_row_quantity, item?.Quantity);
						sizeTextView.Text = GetString(Resource.String.product_details_size, item?.Talla);
						titleTextView.Text = item?.Nombre;
						// The placeholder is set first so a recycled row never keeps the previous
						// product's picture. The thumbnail is loaded only when the product has at
						// least one image, downsampled to 180 dip.
						imageView.SetImageResource(Resource.Drawable.garrino);
						if (item?.Product?.Imagenes?.Length > 0) {
							ImageService.Instance
							.LoadUrl(item?.Product?.Thumbnail)
							.DownSampleInDip(180)
							.Into(imageView);
						}

						// Rows are recycled, so the handler is removed before it is added.
						// Otherwise each rebind would attach another copy and one tap would open
						// the product several times.
						viewItem.Click -= ViewItem_Click;
						viewItem.Click += ViewItem_Click;
					} else {
						// Hide/show sections
						View addressLayout = viewItem.FindViewById(Resource.Id.addressLayout);
						View referenceLayout = viewItem.FindViewById(Resource.Id.referenceLayout);
						View paymentCodeCopyButton = viewItem.FindViewById(Resource.Id.paymentCodeCopyButton);
						View shippingCodeCopyButton = viewItem.FindViewById(Resource.Id.shippingCodeCopyButton);
						View stepBar = viewItem.FindViewById(Resource.Id.stepBar);
						View paymentDetailsSeeButton = viewItem.FindViewById(Resource.Id.paymentDetailsSeeButton);
						View trackWithLayout = viewItem.FindViewById(Resource.Id.trackWithLayout);
						View trackingLayout = viewItem.FindViewById(Resource.Id.trackingLayout);
						View trackingSeeButton = viewItem.FindViewById(Resource.Id.trackingSeeButton);
						LinearLayout stepsLinearLayout = viewItem.FindViewById<LinearLayout>(Resource.Id.stepsLinearLayout);

						// Data
						TextView addressTextView = viewItem.FindViewById<TextView>(Resource.Id.addressTextView);
						TextView dateTextView = viewItem.FindViewById<TextView>(Resource.Id.dateTextView);
						TextView paymentCardTextView = viewItem.FindViewById<TextView>(Resource.Id.paymentCardTextView);
						TextView folioTextView = viewItem.FindViewById<TextView>(Resource.Id.folioTextView);
						TextView paymentCodeTextView = viewItem.FindViewById<TextView>(Resource.Id.paymentCodeTextView);
						TextView paymentHelpTextView = viewItem.FindViewById<TextView>(Resource.Id.paymentHelpTextView);
						TextView shippingCodeTextView = viewItem.FindViewById<TextView>(Resource.Id.shippingCodeTextView);
						TextView shippingCompanyTextView = viewItem.FindViewById<TextView>(Resource.Id.shippingCompanyTextView);
						TextView shippingMethodNameTextView = viewItem.FindViewById<TextView>(Resource.Id.shippingMethodNameTextView);
						TextView statusLongNameTextView = viewItem.FindViewById<TextView>(Resource.Id.statusLongNameTextView);
						TextView subtotalTextView = viewItem.FindViewById<TextView>(Resource.Id.subtotalTextView);
						TextView totalTextView = viewItem.FindViewById<TextView>(Resource.Id.totalTextView);
						TextView typeTextView = viewItem.FindViewById<TextView>(Resource.Id.typeTextView);
						TextView paidTextView = viewItem.FindViewById<TextView>(Resource.Id.paidTextView);
						TextView lastDayPaymentTextView = viewItem.FindViewById<TextView>(Resource.Id.lastDayPaymentTextView);
						Space lastDayPaymentSpace = viewItem.FindViewById<Space>(Resource.Id.lastDayPaymentSpace);
						LinearLayout bancosLinearLayout = viewItem.FindViewById<LinearLayout>(Resource.Id.bancosLinearLayout);

						// Address shipping shows the order's address. Otherwise the branch name
						// and branch address are shown on two lines, and a missing branch leaves
						// just the line break.
						addressTextView.Text = (order.ShippingMethod == ShippingMethodEnum.AddressShipping) ? order.Address : order.Branch?.Nombre + "\n" + order.Branch?.Direccion;
						dateTextView.Text = order.Date.ToString("dd/MMMM/yyyy");
						paymentCardTextView.Text = "**** " + order.PaymentCard;
						folioTextView.Text = order.Id.ToString();
						paymentCodeTextView.Text = order.ReferenciaPago.PaynetRefCode;
						paymentHelpTextView.Text = ParametroController.GetParametroValor("PagoEfectivoAyuda");
						shippingCodeTextView.Text = order.ShippingCode;
						shippingCompanyTextView.Text = GetString(Resource.String.order_details_shipping_company, string.IsNullOrEmpty(order.ShippingCompany) ? "paquetería no asignada" : order.ShippingCompany);
						shippingMethodNameTextView.Text = order.ShippingMethodName;
						statusLongNameTextView.Text = order.StatusLongName;
						totalTextView.Text = order.TotalPrice.ToString("C");
						subtotalTextView.Text = order.TotalPrice.ToString("C");
						// Both tracking sections need address shipping. The tracking details also
						// need a non-empty shipping code.
						trackWithLayout.SetGone(order.ShippingMethod != ShippingMethodEnum.AddressShipping);
						trackingLayout.SetGone(order.ShippingMethod != ShippingMethodEnum.AddressShipping || string.IsNullOrEmpty(order.ShippingCode));
						typeTextView.Text = (order.ShippingMethod == ShippingMethodEnum.AddressShipping) ? "Enviada" : "Lista para entrega";
						paidTextView.SetText(order.Paid ?Resource.String.order_is_paid : Resource.String.order_not_paid);

						// The due date and its spacer show only while the order is unpaid. The day
						// and month names follow the device culture.
						lastDayPaymentTextView.SetGone(order.Paid);
						lastDayPaymentSpace.SetGone(order.Paid);
						lastDayPaymentTextView.Text = Resources.GetString(Resource.String.order_last_day_payment, order.LastDayPayment.ToString("dddd dd 'de' MMM 'de' yyyy"));

						addressLayout.SetGone(true);
						// The payment reference and cash-payment help stay visible only for Cash
						// or Store payments; every other method hides them.
						if (order.PaymentMethod != PaymentMethodEnum.Cash && order.PaymentMethod != PaymentMethodEnum.Store) {
							paymentHelpTextView.SetGone(true);
							referenceLayout.SetGone(true);
						}

						// Status step bar
						LinearLayout.LayoutParams statusLayoutParam = (LinearLayout.LayoutParams)stepBar.LayoutParameters;
						// The bar's weight is how many statuses the order is past Processing, e.g.
						// two statuses past gives weight 2. Statuses before Processing give -1.
						statusLayoutParam.Weight = order.Status >= OrderStatusEnum.Processing ? (float)order.Status - (float)OrderStatusEnum.Processing : -1;
						stepBar.LayoutParameters = statusLayoutParam;
						// Step i is invisible when the order is fewer than i statuses past
						// Processing. Two statuses past shows steps 0 to 2 and hides the rest. A
						// status before Processing gives a negative offset, which hides every
						// step.
						for (int i = 0; i < stepsLinearLayout.ChildCount; i++) {
							  stepsLinearLayout.GetChildAt(i).SetInvisible((int)order.Status - (int)OrderStatusEnum.Processing < i);
						}

						trackingSeeButton.SetGone(order.ShippingMethod != ShippingMethodEnum.AddressShipping);

						// Bancos para pago en sucursales
						string bancoEfectivoJson = ParametroController.GetParametroValor("BancosPagoEfectivo");
						// The banks list is a JSON array in a parameter; no parameter means no
						// bank rows. Rows of an earlier bind of the summary row are cleared first.
						bancosLinearLayout.RemoveAllViews();
						if (!string.IsNullOrEmpty(bancoEfectivoJson)) {
							// Each bank gets a row whose reference is derived from the order's
							// payment reference and the bank's name. Rows are added in the order
							// of the JSON array.
							List<BancoPagoEfectivo> bancos = JsonConvert.DeserializeObject<List<BancoPagoEfectivo>>(bancoEfectivoJson);
							bancos.ForEach(banco => {
								View bankView = LayoutInflater.Inflate(Resource.Layout.row_bank, null);
								TextView bankTextView = bankView.FindViewById<TextView>(Resource.Id.bankTextView);
								TextView bankCountTextView = bankView.FindViewById<TextView>(Resource.Id.bankCountTextView);
								TextView bankReferenceTextView = bankView.FindViewById<TextView>(Resource.Id.bankReferenceTextView);
								bancosLinearLayout.AddView(bankView);
								bankTextView.Text = banco.Nombre;
								bankCountTextView.Text = banco.Cuenta;
								bankReferenceTextView.Text = OrderController.GetReferenciaBanco(order.ReferenciaPago, banco.Nombre);
							});
						}

						// Actions
						paymentCodeCopyButton.Click -= CopyPaymentCodeButton_Click;
						paymentCodeCopyButton.Click += CopyPaymentCodeButton_Click;
						shippingCodeCopyButton.Click -= CopyShippingCodeButton_Click;
						shippingCodeCopyButton.Click += CopyShippingCodeButton_Click;
						paymentDetailsSeeButton.Click -= SeePaymentDetailsButton_Click;
						paymentDetailsSeeButton.Click += SeePaymentDetailsButton_Click;
						trackingSeeButton.Click -= TrackShippingButton_Click;
						trackingSeeButton.Click += TrackShippingButton_Click;
					}
				})
			};
			// A copy of the product list is used, and a null is put at index 0 as the placeholder
			// for the summary row; the order's own list is left as it is.
			adapter.List = new List<OrderProductController>(order.Products);
			adapter.List.Insert(0, null);
			// These header handlers are attached once per OnCreate, so the plain += cannot stack.
			FindViewById(Resource.Id.backButton).Click += BackButton_Click;
			FindViewById(Resource.Id.cartButton).Click += CartButton_Click;
			FindViewById(Resource.Id.notificationButton).Click += NotificationsButton_Click;
			FindViewById(Resource.Id.requestDevolutionButton).Click += RequestDevolutionButton_Click;
			FindViewById(Resource.Id.scrollTopButton).Click += ScrollTopButton_Click;
			recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			cartTextView = FindViewById<TextView>(Resource.Id.cartTextView);
			progressBarLinearLayout = FindViewById<LinearLayout>(Resource.Id.progressBarLinearLayout);
			// The adapter already holds the placeholder and the products, so the first layout pass
			// draws the summary and every product row.
			recyclerView.SetAdapter(adapter);
			recyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(this));
			progressBarLinearLayout.Visibility = ViewStates.Gone;
		}
	}
}
