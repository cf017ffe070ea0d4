/*
 * Shows the products of one order for a return request. The order id comes from the intent and the
 * products from local storage for that id. The order date is shown only when the static
 * OrderController.OrdenDetalle is that same order. The empty-state text depends on whether any
 * product was found.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Return request of an order: shows the order it was opened for and its products.
    /// </summary>
    [Activity(Label = "ReturnListActivity")]
    public class ReturnListActivity : AppCompatActivity
    {
        /// <summary>
        /// The key under which callers put the order id as a long.
        /// </summary>
        public static string OrderIdExtra => "OrderId";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_return_list);

            // A missing extra gives 0, and the products are then looked up for order 0.
            long orderId = Intent.GetLongExtra(OrderIdExtra, 0);
            var products = OrderProductController.GetAllLocalDataForOrder(orderId);
            var order = OrderController.OrdenDetalle;
            FindViewById<TextView>(Resource.Id.returnTitleTextView).Text = GetString(Resource.String.return_title, orderId);
            // The null-conditional comparison is false when there is no detail or it belongs to
            // another order, so the date stays blank. The month is written out in full in the
            // current culture.
            FindViewById<TextView>(Resource.Id.returnDateTextView).Text = order?.Id == orderId ? order.Date.ToString("dd/MMMM/yyyy") : string.Empty;
            FindViewById(Resource.Id.returnEmptyTextView).SetGone(products.Count > 0);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.returnRecyclerView);
            recyclerView.SetAdapter(new SimpleRecyclerViewAdapter<OrderProductController>(Resource.Layout.row_order_product)
            {
                List = products,
                OnItem = (item, itemView, position) =>
                {
                    // Every row shows the same drawable, whatever the product.
                    itemView.FindViewById<ImageView>(Resource.Id.productImageView).SetImageResource(Resource.Drawable.garrino);
                    itemView.FindViewById<TextView>(Resource.Id.titleTextView).Text = item.Nombre;
                    itemView.FindViewById<TextView>(Resource.Id.codeTextView).Text = item.Codigo;
                    // Size and quantity are inserted into format strings instead of being shown as
                    // bare values.
                    itemView.FindViewById<TextView>(Resource.Id.sizeTextView).Text = GetString(Resource.String.product_details_size, item.Talla);
                    itemView.FindViewById<TextView>(Resource.Id.unitsTextView).Text = GetString(Resource.String.order_details_row_quantity, item.Quantity);
                    itemView.FindViewById<TextView>(Resource.Id.priceTextView).Text = item.PrecioTotal.ToString("C");
                }
            });
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
        }
    }
}
