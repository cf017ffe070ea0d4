/*
 * An alert-dialog builder that fills and shows itself in its constructor. It lists the courier
 * tracking events from OrderTrackController's local data, newest first. Above them it shows the
 * shipping company and code of the static OrderController.OrdenDetalle. The optional callback runs
 * only from the OK button.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// The courier's tracking events that OrderController.GetRastreoEstafeta brought, newest first.
    /// </summary>
    public class ShippingTrackDialog : AlertDialog.Builder
    {
        public ShippingTrackDialog(Context context, Action dismissCallback = null) : base(context)
        {
            var order = OrderController.OrdenDetalle;
            // Events are ordered here by Fecha in descending order, whatever order they are stored
            // in.
            var eventos = OrderTrackController.GetAllLocalData().OrderByDescending(e => e.Fecha).ToList();
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.dialog_shipping_track, null);
            // A null order makes both parts null, and string concatenation treats null as empty,
            // so the label becomes a single space.
            view.FindViewById<TextView>(Resource.Id.trackGuideTextView).Text = order?.ShippingCompany + " " + order?.ShippingCode;
            // The empty-state text depends on whether any event was loaded.
            view.FindViewById(Resource.Id.trackEmptyTextView).SetGone(eventos.Count > 0);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.trackRecyclerView);
            recyclerView.SetAdapter(new SimpleRecyclerViewAdapter<OrderTrackController>(Resource.Layout.row_track_event)
            {
                List = eventos,
                OnItem = (item, itemView, position) =>
                {
                    // Day, abbreviated month and year, then the time on a 24-hour clock.
                    itemView.FindViewById<TextView>(Resource.Id.trackDateTextView).Text = item.Fecha.ToString("dd/MMM/yyyy HH:mm");
                    itemView.FindViewById<TextView>(Resource.Id.trackDescriptionTextView).Text = item.Descripcion;
                    itemView.FindViewById<TextView>(Resource.Id.trackPlaceTextView).Text = item.Lugar;
                }
            });
            recyclerView.SetLayoutManager(new LinearLayoutManager(context));

            SetTitle(Resource.String.shipping_track_title);
            SetView(view);
            SetPositiveButton(Resource.String.ok_button, (sender, e) => dismissCallback?.Invoke());
            Show();
        }
    }
}
