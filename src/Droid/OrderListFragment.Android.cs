/*
 * Shows the current user's orders as a paged list in an Android fragment, with header buttons for
 * the cart, notifications, sort order and scrolling to the top. SetView inflates the layout, wires
 * the listeners, resets the order state in OrderController and starts the first load through
 * GetRemoteData, whose callback redraws the list through SetOrders. The row binder asks for the
 * next page as rows past the loaded count are bound, and the caragandoOrdenes flag keeps those
 * requests from overlapping. An order id passed in the hosting activity's intent is opened once
 * the first load callback runs. The notification badge follows a static event that is subscribed
 * in SetView and removed in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
	public class OrderListFragment : AndroidX.Fragment.App.Fragment
	{
		/// <summary>
		/// Key under which the hosting activity's intent may carry an order id; SetView reads it
		/// once and then removes it from the intent.
		/// </summary>
		public static string OrderIdExtra => "OrderIdExtra";

		/// <summary>
		/// Position of the chosen entry in the range dropdown; SetView shows the item at this index
		/// as the field's text.
		/// </summary>
		int currentRangeIndex;
		/// <summary>
		/// Id of the radio option picked in the reorder dialog. GetRemoteData maps
		/// menos_recientes_radio to oldest-first and any other value to newest-first.
		/// </summary>
		int selectedResourceId;
		AutoCompleteTextView rangeAutoComplete;
		RecyclerView recyclerView;
		SimpleRecyclerViewAdapter<OrderController> adapter;
		SwipeRefreshLayout swipeRefreshLayout;
		TextView cartTextView;
		UserSessionController userSession;
		LinearLayout sinOrdenesLinearLayout;
		LinearLayout progressBarLinearLayout;
		TextView notificacionBadgeTextView;
		string mensajeSinConexion;

		/// <summary>
		/// True while a page request is in flight. The row binder checks it so that scrolling does
		/// not start a second request before the first one returns.
		/// </summary>
		bool caragandoOrdenes = false;
		/// <summary>
		/// Order id taken from the launching intent, kept until the first load callback opens it;
		/// zero means there is none.
		/// </summary>
		long ordenIdDetalle;
		/// <summary>
		/// Handler bound to this fragment instance; SetView creates a new one each time it runs.
		/// </summary>
		EventHandler actualizarNotificaciones;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return SetView(inflater, container);
		}

		public override void OnDestroyView()
		{
			// The event is static, so without this line it would keep a reference to this fragment
			// and go on calling SetNotificacionesBadge after the view is gone.
			NotificationController.ActualizarNumeroNotificaciones -= actualizarNotificaciones;
			base.OnDestroyView();
		}

		public override void OnStart()
		{
			base.OnStart();
			// Runs each time the fragment becomes visible, so the count is current after returning
			// from the cart screen. When GetLocalData returns null, the label keeps its previous
			// text and visibility.
			var cart = CartController.GetLocalData();

			if (cart != null)
			{
				var totalCartItems = cart.TotalProducts;

				cartTextView.Text = totalCartItems.ToString();
				// A count of 3 shows "3"; a count of 0 or less passes true and the label is
				// hidden.
				cartTextView.SetGone(totalCartItems <= 0);
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			AppAnalytics.Instance.LogEvent("screen_view", new Dictionary<object, object>
			{
				{ "screen_class", "OrderList" },
				{ "screen_name", "Order list" }
			});
		}

		#region Events

		private void CartButton_Click(object sender, EventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "CartButton" }
			});

			OpenCart();
		}

		private void NotificationsButton_Click(object sender, EventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "NotificationsButton" }
			});

			// The registration result is only logged, and the notifications screen opens without
			// waiting for it.
			RegisterFuncionality((int)TipoFuncionalidadEnum.NotificationHistory);
			OpenNotifications();
		}

		private void RegisterFuncionality(int funcionalityId)
		{
			FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId, (requestStatus, message) =>
			{
				if (requestStatus == RequestStatusEnum.Success)
					System.Console.WriteLine("Register FuncionalityId: {0}. Success message: {1} ", funcionalityId, message);
				else
					System.Console.Error.WriteLine("Register Funcionality: {0}." +
					"Fail message: {1} ", funcionalityId, message);
			});
		}

		private void ReorderButton_Click(object sender, EventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "ReorderButton" }
			});

			OpenReorderDialog();
		}

		private void RangeAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "SizesAutoComplete" }
			});

			// Only the position is recorded; no reload is started here.
			currentRangeIndex = e.Position;
		}

		private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "SwipeRefreshLayout" }
			});

			// Pulling the list only logs the gesture and clears the spinner. Loading is driven by
			// scrolling, the retry button and the reorder dialog.
			swipeRefreshLayout.Refreshing = false;
		}

		private void ScrollTopButton_Click(object sender, EventArgs e)
		{
			AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
			{
				{ "sender", "ScrollTopButton" }
			});

			recyclerView.SmoothScrollToPosition(0);
		}

		private void ViewItem_Click(object sender, EventArgs e)
		{
			// Maps the tapped row view to its adapter position and reads the order at that index.
			// Rows bound to a null item have this handler removed, so only rows showing an order
			// reach here; Id.Value throws if the Id is null.
			var adapterPosition = (sender as View).GetAdapterPositionInRecyclerView(recyclerView);
			System.Console.WriteLine("Clicked on view item {0}", adapterPosition);

			var orden = adapter.List[adapterPosition];
			OpenOrderWithId(orden.Id.Value);
		}

		private void VolverCargarButton_Click(object sender, EventArgs e)
		{
			// Hides the empty-state panel and shows the list again before reloading from the
			// start.
			sinOrdenesLinearLayout.Visibility = ViewStates.Gone;
			swipeRefreshLayout.Visibility = ViewStates.Visible;

			GetRemoteData(reiniciarOrdenes: true);
		}

		private void GetRemoteData(bool reiniciarOrdenes)
		{
			// The connectivity check comes first, so when offline neither the loading flag nor the
			// spinner changes.
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Error, mensajeSinConexion, "OK");
				return; 
			}

			caragandoOrdenes = true;

			// Clears the loaded orders so paging starts over. The retry button and a changed sort
			// order pass true.
			if (reiniciarOrdenes) OrderController.ReiniciarOrdenes();

			// Once CargaCompleta is true, no request is made and only the flag and the spinner are
			// cleared.
			if (!OrderController.CargaCompleta)
			{
				swipeRefreshLayout.Refreshing = true;

				var sortOrderOption = selectedResourceId == Resource.Id.menos_recientes_radio ?
								   OrdenOrderByEnum.MenosReciente : OrdenOrderByEnum.MasReciente;

				OrderController.GetRemoteDataForUser(sortOrderOption, (requestStatus, message) =>
				{
					if (requestStatus == RequestStatusEnum.Success)
					{
						SetOrders();
					}
					else
					{
						AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK");
					}

					caragandoOrdenes = false;
					swipeRefreshLayout.Refreshing = false;

					// Clearing the id before opening the order keeps later page loads from opening
					// it again. This runs whether the load succeeded or failed.
					if (ordenIdDetalle > 0)
					{
						var ordenId = ordenIdDetalle;
						ordenIdDetalle = 0;
						OpenOrderWithId(ordenId);
					}
				}); 
			}
			else
			{
				caragandoOrdenes = false;
				swipeRefreshLayout.Refreshing = false;
			}
		}

		#endregion

		#region Methods

		private void OpenCart()
		{
			var intent = new Intent(Context, typeof(CartListActivity));
			StartActivity(intent);
		}

		private void OpenNotifications()
		{
			var intent = new Intent(Context, typeof(NotificationListActivity));
			StartActivity(intent);
		}

		private void OpenOrderWithId(long ordenId)
		{
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
			{
				AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Error, mensajeSinConexion, "OK");
				return;
			}

			// The progress overlay covers the screen while the detail is fetched and is hidden in
			// both outcomes. The detail is fetched into OrderController before
			// OrderDetailsActivity starts, and the intent carries no extras.
			progressBarLinearLayout.Visibility = ViewStates.Visible;

			OrderController.GetDetalleOrdenRemote(ordenId, (requestStatus, message) =>
			{
				if (requestStatus == RequestStatusEnum.Success)
				{
					RegisterFuncionality((int)TipoFuncionalidadEnum.OrderViewing);
					var intent = new Intent(Context, typeof(OrderDetailsActivity));
					StartActivity(intent);
				}
				else
				{
					AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK");
				}

				progressBarLinearLayout.Visibility = ViewStates.Gone;
			});
		}

		private void OpenReorderDialog()
		{
			// The current choice is captured before the dialog opens so the callback can compare
			// against it. A reload happens only when a different option is picked. The lambda
			// parameter hides the field, hence the this. qualifier.
			int ordenSeleccionado = this.selectedResourceId;
			new OrderReorderDialog(Context, this.selectedResourceId, (selectedResourceId) =>
			{
				if (ordenSeleccionado != selectedResourceId)
				{
					this.selectedResourceId = selectedResourceId;
					GetRemoteData(true);
				}
			});
		}

		private void SetOrders()
		{
			var ordenes = OrderController.GetAllLocalData();
			int totalOrders = OrderController.GetTotalOrdenes();

			// A total of 57 sets TotalItems to 57; a total of 0 sets it to null.
			adapter.TotalItems = totalOrders != 0 ? totalOrders : (int?)null;
			adapter.List = ordenes;
			adapter.NotifyDataSetChanged();

			// When SinOrdenes is true, the empty-state panel replaces the list.
			if (OrderController.SinOrdenes)
			{
				sinOrdenesLinearLayout.Visibility = ViewStates.Visible;
				swipeRefreshLayout.Visibility = ViewStates.Gone;
			}
			else
			{
				sinOrdenesLinearLayout.Visibility = ViewStates.Gone;
				swipeRefreshLayout.Visibility = ViewStates.Visible;
			}
		}

		private void SetNotificacionesBadge()
		{
			// An unread count of 4 shows the badge with "4"; a count of 0 or less hides it.
			if (NotificationController.NotificacionesNoLeidas > 0)
			{
				// The badge event may be raised off the UI thread, so both cases are posted to it.
				Activity?.RunOnUiThread(() =>
				{
					notificacionBadgeTextView.Visibility = ViewStates.Visible;
					notificacionBadgeTextView.Text = NotificationController.NotificacionesNoLeidas.ToString();
				});
			}
			else
				Activity?.RunOnUiThread(() => notificacionBadgeTextView.Visibility = ViewStates.Gone);
		}

		#endregion

		#region UIComponents

		private View SetView(LayoutInflater inflater, ViewGroup container)
		{
			userSession = UserSessionController.GetLocalData();

			// RecyclerView
			adapter = new SimpleRecyclerViewAdapter<OrderController>(Resource.Layout.list_item_order)
			{
				OnItem = (item, viewItem, position) =>
				{
					var orderDateTextView = viewItem.FindViewById<TextView>(Resource.Id.order_date_text_view);
					var numberOrder = viewItem.FindViewById<TextView>(Resource.Id.order_number_text_view);
					var totalPrice = viewItem.FindViewById<TextView>(Resource.Id.order_total_price_text_view);
					var totalProducts = viewItem.FindViewById<TextView>(Resource.Id.order_total_products_text_view);
					var statusResellerText = viewItem.FindViewById<TextView>(Resource.Id.order_status_text_view);

					// Rows with a null item get blank text, the light_blue_700 background and no
					// click handler; rows with an order get the cyan background.
					if (item != null)
					{
						var total_products = item.TotalProducts;

						// Date as day, full month name and year separated by slashes; the price
						// uses the current culture's currency format.
						orderDateTextView.Text = item.Date.ToString("dd/MMMM/yyyy");
						numberOrder.Text = item.Id?.ToString();
						totalPrice.Text = item.TotalPrice.ToString("C");
						// The count is passed twice: once to pick the plural form and once as the
						// format argument.
						totalProducts.Text = Resources.GetQuantityString(Resource.Plurals.product_count_text, total_products, total_products);
						statusResellerText.Text = item.ShippingMethodName;

						orderDateTextView.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.cyan)));
						numberOrder.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.cyan)));
						totalPrice.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.cyan)));
						totalProducts.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.cyan)));
						statusResellerText.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.cyan)));

						// Removing the handler before adding it keeps exactly one handler on a
						// recycled row view, however often that view is bound again.
						viewItem.Click -= ViewItem_Click;
						viewItem.Click += ViewItem_Click;
					}
					else
					{
						orderDateTextView.Text = string.Empty;
						numberOrder.Text = string.Empty;
						totalPrice.Text = string.Empty;
						totalProducts.Text = string.Empty;
						statusResellerText.Text = string.Empty;

						orderDateTextView.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.light_blue_700)));
						numberOrder.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.light_blue_700)));
						totalPrice.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.light_blue_700)));
						totalProducts.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.light_blue_700)));
						statusResellerText.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.light_blue_700)));

						viewItem.Click -= ViewItem_Click;
					}

					var ordenesCargadas = OrderController.GetOrdenesCargadas();
					// Paging trigger: binding a row past the count already loaded asks for the
					// next page, unless a load is running or nothing has loaded yet. Example: with
					// 20 orders loaded, binding position 20 fetches more.
					if (ordenesCargadas != 0 && position >= ordenesCargadas && !caragandoOrdenes)
						GetRemoteData(false);
				}
			};

			var view = inflater.Inflate(Resource.Layout.order_list, container, false);

			// Header
			var cartButton = view.FindViewById(Resource.Id.cart_button);
			var notificationsButton = view.FindViewById(Resource.Id.notification_button);
			var sortButton = view.FindViewById(Resource.Id.sort_button);
			var scrollTopButton = view.FindViewById(Resource.Id.scroll_top_button);
			var volverCargarButton = view.FindViewById(Resource.Id.volver_cargar_button);

			rangeAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.range_autocomplete_text_view);
			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.order_list_recycler_view);
			swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.order_swipe_refresh_layout);
			cartTextView = view.FindViewById<TextView>(Resource.Id.cart_text_view);

			sinOrdenesLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.sin_ordenes_linear_layout);
			progressBarLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.progress_bar_linear_layout);
			notificacionBadgeTextView = view.FindViewById<TextView>(Resource.Id.notification_badge_text_view);

			// Default values init
			progressBarLinearLayout.Visibility = ViewStates.Gone;
			var rangesNotificationAdapter = ArrayAdapter.CreateFromResource(Context, Resource.Array.rango_notificaciones, Resource.Layout.support_simple_spinner_dropdown_item);
			rangeAutoComplete.Adapter = rangesNotificationAdapter;
			// With no input type the field cannot be typed into, so it works only as a dropdown.
			rangeAutoComplete.InputType = Android.Text.InputTypes.Null;
			// Passing false sets the text without filtering the dropdown's items.
			rangeAutoComplete.SetText(rangeAutoComplete.Adapter.GetItem(currentRangeIndex).ToString(), false);
			recyclerView.SetAdapter(adapter);
			recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			selectedResourceId = Resource.Id.mas_recientes_radio;

			// Offline alert text. It must be set before GetRemoteData runs at the end of this
			// method.
			mensajeSinConexion = ParametroController.GetParametroValor("SinConexion");

			sinOrdenesLinearLayout.Visibility = ViewStates.Gone;
			// A missing intent, missing extras or a missing key all give 0. Removing the extra
			// keeps a recreated view from opening the same order again.
			ordenIdDetalle = Activity.Intent?.Extras?.GetLong(OrderIdExtra, 0) ?? 0;
			Activity.Intent?.RemoveExtra(OrderIdExtra);

			// Listeners
			cartButton.Click += CartButton_Click;
			notificationsButton.Click += NotificationsButton_Click;
			sortButton.Click += ReorderButton_Click;
			rangeAutoComplete.ItemClick += RangeAutoComplete_ItemClick;
			scrollTopButton.Click += ScrollTopButton_Click;
			volverCargarButton.Click += VolverCargarButton_Click;
			swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
			// Kept in a field so OnDestroyView can unsubscribe it.
			NotificationController.ActualizarNumeroNotificaciones += actualizarNotificaciones = (object sender, EventArgs e) => SetNotificacionesBadge();

			// Order matters: the badge is drawn, the order state is reset, the list is drawn from
			// that reset state, and only then is the first page requested.
			SetNotificacionesBadge();
			OrderController.ReiniciarOrdenes();
			SetOrders();
			GetRemoteData(false);

			return view;
		}

		#endregion
	}
}
