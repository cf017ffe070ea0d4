/*
 * An alert-dialog builder that fills and shows itself inside its constructor, so creating one
 * displays the dialog. It reads the static OrderController.OrdenDetalle, which must already hold
 * the order. It fills in the payment method text, the paid state, the total, and a list of the
 * item names and prices. The optional callback runs only when the OK button is pressed.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Payment details of the order shown (OrderController.OrdenDetalle): method, card, price breakdown and total.
    /// </summary>
    public class PurchaseDetailsDialog : AlertDialog.Builder
    {
        public PurchaseDetailsDialog(Context context, Action dismissCallback = null) : base(context)
        {
            var order = OrderController.OrdenDetalle;
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.dialog_purchase_details, null);
            // The PaymentMethod value, cast to int, is used as an index into the payment_methods
            // string array, so the array's order must follow the enum's values.
            var method = context.Resources.GetStringArray(Resource.Array.payment_methods)[(int)order.PaymentMethod];
            // When a card is stored it follows the method after a mask, as in "method **** 4321";
            // otherwise the method name appears alone.
            view.FindViewById<TextView>(Resource.Id.paymentMethodTextView).Text = string.IsNullOrEmpty(order.PaymentCard) ? method : method + " **** " + order.PaymentCard;
            view.FindViewById<TextView>(Resource.Id.paymentStateTextView).Text = context.GetString(order.Paid ? Resource.String.order_is_paid : Resource.String.order_not_paid);
            view.FindViewById<TextView>(Resource.Id.paymentTotalTextView).Text = order.TotalPrice.ToString("C");

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.paymentItemsRecyclerView);
            recyclerView.SetAdapter(new SimpleRecyclerViewAdapter<OrderItemController>(Resource.Layout.row_purchase_detail)
            {
                List = order.Items,
                OnItem = (item, itemView, position) =>
                {
                    itemView.FindViewById<TextView>(Resource.Id.itemNameTextView).Text = item.Name;
                    itemView.FindViewById<TextView>(Resource.Id.itemPriceTextView).Text = item.Precio.ToString("C");
                }
            });
            recyclerView.SetLayoutManager(new LinearLayoutManager(context));

            SetTitle(Resource.String.purchase_details_title);
            SetView(view);
            // Closing the dialog by back or by tapping outside does not run the callback.
            SetPositiveButton(Resource.String.ok_button, (sender, e) => dismissCallback?.Invoke());
            // Showing here means callers never call Show themselves.
            Show();
        }
    }
}
