/*
 * Lets the user narrow a product list by brand, colour, finish, size and price, starting from the
 * filters the calling intent already carries. The caller fills the static Productos list before
 * starting the activity. OnCreate builds one Opciones check-box list for each attribute and
 * converts the incoming exclusive price bounds into inclusive numbers in the text boxes. Apply
 * converts the typed prices back to exclusive bounds, adds each list's checked values, and
 * finishes with Result.Ok. Clear only resets the screen and returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Filter screen: offers the brands, colours, finishes, sizes and price range of Productos and
    /// returns the chosen ones. The typed prices are inclusive; the returned price extras are the
    /// exclusive bounds ProductListFragment compares with (int.MinValue / int.MaxValue: no bound).
    /// </summary>
    [Activity]
    public class ProductFiltersActivity : AppCompatActivity
    {
        public const string ProductsCategoryIdExtra = "ProductsCategoryIdExtra";
        public const string BrandsExtra = "BrandsExtra";
        public const string ColorsExtra = "ColorsExtra";
        public const string FabricsExtra = "FabricsExtra";
        public const string SizesExtra = "SizesExtra";
        public const string PriceFromExtra = "PriceFromExtra";
        public const string PriceToExtra = "PriceToExtra";

        /// <summary>
        /// Shared static input that the caller must set before starting this activity; a null value
        /// is read as an empty list. The activity reads it but never writes it.
        /// </summary>
        public static List<ProductController> Productos { get; set; }

        private EditText priceFromEditText;
        private EditText priceToEditText;
        private Opciones brands;
        private Opciones colors;
        private Opciones fabrics;
        private Opciones sizes;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_product_filters);
            Title = GetString(Resource.String.filters_title);

            List<ProductController> productos = Productos ?? new List<ProductController>();
            priceFromEditText = FindViewById<EditText>(Resource.Id.priceFromEditText);
            priceToEditText = FindViewById<EditText>(Resource.Id.priceToEditText);

            if (productos.Count > 0)
            {
                List<double> precios = productos.ConvertAll(p => p.AdjustedCurrentPrice);
                // The hints show the cheapest price rounded down and the dearest rounded up, as
                // currency with no decimals. For example, prices of 199.50 and 1250.25 give hints
                // of 199 and 1251.
                priceFromEditText.Hint = GetString(Resource.String.filters_price_from_hint, Math.Floor(precios.Min()).ToString("C0"));
                priceToEditText.Hint = GetString(Resource.String.filters_price_to_hint, Math.Ceiling(precios.Max()).ToString("C0"));
            }

            // A missing extra gives the sentinel value, which leaves its text box empty.
            int priceFrom = Intent.GetIntExtra(PriceFromExtra, int.MinValue);
            int priceTo = Intent.GetIntExtra(PriceToExtra, int.MaxValue);
            // Converts an exclusive bound back to the inclusive number the user typed: a
            // PriceFromExtra of 99 shows 100, and a PriceToExtra of 501 shows 500.
            priceFromEditText.Text = priceFrom != int.MinValue ? (priceFrom + 1).ToString() : string.Empty;
            priceToEditText.Text = priceTo != int.MaxValue ? (priceTo - 1).ToString() : string.Empty;

            brands = new Opciones(this, Resource.Id.brandsRecyclerView, productos.Select(p => p.Marca), Intent.GetStringArrayExtra(BrandsExtra));
            colors = new Opciones(this, Resource.Id.colorsRecyclerView, productos.Select(p => p.Color), Intent.GetStringArrayExtra(ColorsExtra));
            fabrics = new Opciones(this, Resource.Id.fabricsRecyclerView, productos.Select(p => p.Acabado), Intent.GetStringArrayExtra(FabricsExtra));
            // Sizes are flattened from every product's Tallas array, and a null array adds
            // nothing.
            sizes = new Opciones(this, Resource.Id.sizesRecyclerView, productos.SelectMany(p => p.Tallas ?? new string[0]), Intent.GetStringArrayExtra(SizesExtra));

            FindViewById(Resource.Id.clearButton).Click += ClearButton_Click;
            FindViewById(Resource.Id.applyButton).Click += ApplyButton_Click;
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            priceFromEditText.Text = string.Empty;
            priceToEditText.Text = string.Empty;
            // Clears the range error that Apply may have set on the upper box.
            priceToEditText.Error = null;
            new[] { brands, colors, fabrics, sizes }.ToList().ForEach(o => o.Limpiar());
        }

        private void ApplyButton_Click(object sender, EventArgs e)
        {
            // Empty text, text with decimals and numbers outside the int range all fail TryParse
            // and become null, which means that side has no bound.
            int? priceFrom = int.TryParse(priceFromEditText.Text, out int from) ? from : (int?)null;
            int? priceTo = int.TryParse(priceToEditText.Text, out int to) ? to : (int?)null;
            // Comparing two nullable ints gives false when either one is null, so only a range
            // with both ends set and reversed is rejected. The activity then stays open. Equal
            // ends are accepted: 100 to 100 returns 99 and 101.
            if (priceFrom > priceTo)
            {
                priceToEditText.Error = GetString(Resource.String.filters_price_error);
                return;
            }

            Intent data = new Intent();
            // Turns the inclusive numbers into exclusive bounds. A typed 100 to 500 returns 99 and
            // 501, and an empty box returns the matching sentinel.
            data.PutExtra(PriceFromExtra, priceFrom.HasValue ? priceFrom.Value - 1 : int.MinValue);
            data.PutExtra(PriceToExtra, priceTo.HasValue ? priceTo.Value + 1 : int.MaxValue);
            data.PutExtra(BrandsExtra, brands.Elegidas.ToArray());
            data.PutExtra(ColorsExtra, colors.Elegidas.ToArray());
            data.PutExtra(FabricsExtra, fabrics.Elegidas.ToArray());
            data.PutExtra(SizesExtra, sizes.Elegidas.ToArray());
            // The result must be set before Finish so that the caller receives it.
            SetResult(Result.Ok, data);
            Finish();
        }

        /// <summary>
        /// One list of check boxes: the distinct values offered (sizes in numeric order) and the
        /// checked ones.
        /// </summary>
        private class Opciones
        {
            /// <summary>
            /// Holds the checked values, always a subset of the offered ones. OnItem reads it,
            /// check-box events and Limpiar change it, and Apply copies it out.
            /// </summary>
            public readonly List<string> Elegidas;
            private readonly SimpleRecyclerViewAdapter<string> adapter;

            public Opciones(Activity activity, int listId, IEnumerable<string> valores, string[] elegidas)
            {
                // Drops null and empty values and duplicates. Values that parse as numbers
                // (invariant culture) come first in numeric order; all others get double.MaxValue
                // and so follow alphabetically. For example, "10", "8", "S", "9.5", "M" becomes 8,
                // 9.5, 10, M, S.
                List<string> ofrecidos = valores.Where(v => !string.IsNullOrEmpty(v)).Distinct()
                    .OrderBy(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : double.MaxValue)
                    .ThenBy(v => v).ToList();
                // Preselected values from the intent that no product offers any more are
                // discarded; a null array means nothing is preselected.
                Elegidas = (elegidas ?? new string[0]).Where(ofrecidos.Contains).ToList();
                adapter = new SimpleRecyclerViewAdapter<string>(Resource.Layout.item_filter_option)
                {
                    List = ofrecidos,
                    OnItem = (item, view, position) =>
                    {
                        CheckBox checkBox = (CheckBox)view;
                        // Recycled views keep the handler from their earlier binding. Removing it
                        // first leaves exactly one subscription per view and stops the Checked
                        // assignment below from running it.
                        checkBox.CheckedChange -= CheckBox_CheckedChange;
                        checkBox.Text = item;
                        checkBox.Checked = Elegidas.Contains(item);
                        checkBox.CheckedChange += CheckBox_CheckedChange;
                    },
                };
                RecyclerView list = activity.FindViewById<RecyclerView>(listId);
                list.SetLayoutManager(new LinearLayoutManager(activity));
                list.SetAdapter(adapter);
            }

            public void Limpiar()
            {
                Elegidas.Clear();
                // Rebinding the visible rows unchecks them without changing Elegidas again,
                // because handlers are detached while a row is bound.
                adapter.NotifyDataSetChanged();
            }

            private void CheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                // The value comes from the box's label, which OnItem set to the offered item.
                string valor = ((CheckBox)sender).Text;
                // Removing before adding keeps each value in the list at most once, even if the
                // same state is reported twice.
                Elegidas.Remove(valor);
                if (e.IsChecked)
                {
                    Elegidas.Add(valor);
                }
            }
        }
    }
}
