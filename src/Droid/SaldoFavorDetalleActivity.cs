/*
 * Lists the store-credit movements kept locally by SaldoFavorController, newest first, under the
 * balance from SaldoFavorController.SaldoTotal. Each row shows the movement type, a signed amount,
 * the date and the balance after that movement. The order comes from the sort here, not from
 * storage.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Store-credit balance and its movements, newest first, as SaldoFavorController last stored them.
    /// </summary>
    [Activity]
    public class SaldoFavorDetalleActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_saldo_favor_detalle);

            // Sorting by Fecha in descending order puts the latest movement at the top.
            var movimientos = SaldoFavorController.GetAllLocalData().OrderByDescending(m => m.Fecha).ToList();
            FindViewById<TextView>(Resource.Id.saldoTotalTextView).Text = SaldoFavorController.SaldoTotal.ToString("C");
            // The "no movements" text depends on whether the list has any entries.
            FindViewById(Resource.Id.sinMovimientosTextView).SetGone(movimientos.Count > 0);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.movimientosRecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(new SimpleRecyclerViewAdapter<SaldoFavorController>(Resource.Layout.row_saldo_favor)
            {
                List = movimientos,
                OnItem = (movimiento, view, position) =>
                {
                    var abono = movimiento.TipoTransaccion == TipoSaldoFavorEnum.Abono;
                    // The enum member's name is shown as it is, with no translation.
                    view.FindViewById<TextView>(Resource.Id.tipoTextView).Text = movimiento.TipoTransaccion.ToString();
                    // Credits (Abono) show their Abono amount as positive; every other type shows
                    // Cargo negated, so a Cargo of 150 appears as minus 150 in currency.
                    view.FindViewById<TextView>(Resource.Id.montoTextView).Text = (abono ? movimiento.Abono : -movimiento.Cargo).ToString("C");
                    // "d" gives the current culture's short date.
                    view.FindViewById<TextView>(Resource.Id.fechaTextView).Text = movimiento.Fecha.ToString("d");
                    view.FindViewById<TextView>(Resource.Id.saldoTextView).Text = movimiento.Saldo.ToString("C");
                }
            });
        }
    }
}
