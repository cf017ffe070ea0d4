/*
 * Lists notifications kept by NotificationController. OnCreate resets the controller's data and
 * loads the first page, and each further page comes from the load-more button. After every load,
 * the adapter is rebound to the controller's whole local list. The loaded and total counts, the
 * empty state and the end of paging all come from the controller, not from fields here. A tap
 * fetches that notification's detail, marks it read locally and, if it was unread, on the server,
 * then opens it according to its type.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// The member's notifications page by page, unread ones marked; a tap reads one and shows its
    /// text, opens its link or opens its order.
    /// </summary>
    [Activity(Label = "Notificaciones")]
    public class NotificationListActivity : AppCompatActivity
    {
        private RecyclerView recyclerView;
        /// <summary>
        /// Its List is replaced with the controller's local data on every redraw, and taps index
        /// into it.
        /// </summary>
        private SimpleRecyclerViewAdapter<NotificationController> adapter;
        private TextView countTextView;
        private View emptyTextView;
        private View progressBar;
        private View loadMoreButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_notification_list);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.notificationsRecyclerView);
            countTextView = FindViewById<TextView>(Resource.Id.notificationsCountTextView);
            emptyTextView = FindViewById(Resource.Id.notificationsEmptyTextView);
            progressBar = FindViewById(Resource.Id.notificationsProgressBar);
            loadMoreButton = FindViewById(Resource.Id.notificationsLoadMoreButton);

            adapter = new SimpleRecyclerViewAdapter<NotificationController>(Resource.Layout.row_notification);
            adapter.OnItem = BindNotification;
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(adapter);

            FindViewById(Resource.Id.notificationsBackButton).Click += (sender, e) => Finish();
            loadMoreButton.Click += (sender, e) => LoadPage();

            // The reset comes before the first request, so each visit to this screen starts its
            // paging afresh.
            NotificationController.ReiniciarDatos();
            LoadPage();
        }

        private void LoadPage()
        {
            SetBusy(true);
            NotificationController.GetNotificaciones((requestStatus, message) => RunOnUiThread(() =>
            {
                SetBusy(false);
                // The list is redrawn even when the request fails, so rows already loaded stay on
                // screen behind the alert.
                ShowNotifications();
                if (requestStatus != RequestStatusEnum.Success)
                {
                    AppAlertDialog.ShowSimpleAlert(this, requestStatus, message ?? GetString(Resource.String.request_failed));
                }
            }));
        }

        private void ShowNotifications()
        {
            adapter.List = NotificationController.GetAllLocalData();
            adapter.NotifyDataSetChanged();
            // The empty text shows only while SinNotificaciones is true, and load-more hides once
            // CargaCompleta is true.
            emptyTextView.SetGone(!NotificationController.SinNotificaciones);
            loadMoreButton.SetGone(NotificationController.CargaCompleta);
            // The count line is filled with two numbers, loaded then total, for example 20 of 57.
            countTextView.Text = GetString(Resource.String.notifications_count, NotificationController.GetNotificacionesCargadas(), NotificationController.GetTotalNotificaciones());
        }

        private void BindNotification(NotificationController item, View view, int position)
        {
            view.FindViewById(Resource.Id.notificationUnreadTextView).SetGone(item.Leida);
            view.FindViewById<TextView>(Resource.Id.notificationTitleTextView).Text = item.Titulo;
            view.FindViewById<TextView>(Resource.Id.notificationMessageTextView).Text = item.Mensaje;
            view.FindViewById<TextView>(Resource.Id.notificationDateTextView).Text = item.FechaCreacion.ToString("dd/MM/yyyy HH:mm");
            // Rows are recycled, so the handler is removed before it is added; otherwise a reused
            // row would run Notification_Click once for each bind.
            view.Click -= Notification_Click;
            view.Click += Notification_Click;
        }

        private void Notification_Click(object sender, EventArgs e)
        {
            // The row's current adapter position picks the item, so a recycled row maps to what it
            // shows now.
            var notificacion = adapter.List[(sender as View).GetAdapterPositionInRecyclerView(recyclerView)];
            SetBusy(true);
            NotificationController.GetNotificacionDetalle(notificacion.NotificacionId, (requestStatus, message) => RunOnUiThread(() =>
            {
                SetBusy(false);
                var detalle = NotificationController.NotificacionDetalle;
                // The detail is read from a shared property, so a reply whose id isn't the tapped
                // notification's is treated like a failure and nothing is opened.
                if (requestStatus != RequestStatusEnum.Success || detalle?.NotificacionId != notificacion.NotificacionId)
                {
                    AppAlertDialog.ShowSimpleAlert(this, requestStatus, message ?? GetString(Resource.String.request_failed));
                    return;
                }
                if (!notificacion.Leida)
                {
                    // The server is told only about notifications that were unread, and its reply
                    // is not awaited.
                    NotificationController.SetNotificacionLeida(notificacion.NotificacionId, null);
                }
                // The detail is saved as read before the list is redrawn from local data.
                detalle.Leida = true;
                detalle.SaveLocal();
                ShowNotifications();
                OpenNotification(detalle);
            }));
        }

        private void OpenNotification(NotificationController notificacion)
        {
            switch (notificacion.TipoNotificacionId)
            {
                case TipoNotificacionEnum.URL:
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(notificacion.URL)));
                    break;
                case TipoNotificacionEnum.OrdenEstatus:
                    var intent = new Intent(this, typeof(NavigationActivity));
                    // A null OrdenId is sent as 0.
                    intent.PutExtra(OrderListFragment.OrderIdExtra, notificacion.OrdenId.GetValueOrDefault());
                    // ClearTop closes the activities above an existing NavigationActivity, this
                    // list included, so the orders tab opens without this screen left behind it.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    StartActivity(intent);
                    break;
                default:
                    // Any other type just shows its title and text in a dialog.
                    new AlertDialog.Builder(this)
                        .SetTitle(notificacion.Titulo)
                        .SetMessage(notificacion.Mensaje)
                        .SetPositiveButton(Resource.String.ok_button, (s, a) => { })
                        .Show();
                    break;
            }
        }

        private void SetBusy(bool busy)
        {
            progressBar.SetGone(!busy);
            // Only load-more is disabled while busy; rows can still be tapped.
            loadMoreButton.Enabled = !busy;
        }
    }
}
