/*
 * Lets the user choose between raising prices by a configured percentage and leaving them
 * unchanged, saves the choice in local user preferences, and reports accept or cancel through a
 * callback. The percentages come from the PreciosClientes parameter and fill a drop-down. The
 * adjustment is held as a multiplier in which 1 means no change. Item clicks and the radio group
 * update priceAdjustment and priceAdjustmentIndex, and OK logs a functionality id, saves both
 * values and invokes the callback.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    public class PricesDialog : AlertDialog.Builder
    {
        private readonly Action<RespuestaDialogoConfirmacionEnum> successCallback;
        private readonly AutoCompleteTextView incrementAutoComplete;
        /// <summary>
        /// Percent values parsed from the parameter, such as 10 for a 10% increase; the array is
        /// never empty because a non-empty string splits into at least one entry and the fallback
        /// supplies one.
        /// </summary>
        private readonly double[] increments;
        /// <summary>
        /// Position of the chosen percentage in increments; it is kept while the other option is
        /// selected, so switching back restores it.
        /// </summary>
        private byte priceAdjustmentIndex;
        /// <summary>
        /// Price multiplier: 1 for no change, or 1 + percent/100 for an increase, for example 1.15
        /// for 15%.
        /// </summary>
        private double priceAdjustment;
        private AlertDialog alertDialog;

        public PricesDialog(Context context, Action<RespuestaDialogoConfirmacionEnum> successCallback) : base(context)
        {
            View layoutView = LayoutInflater.From(context).Inflate(Resource.Layout.prices, null);
            SetView(layoutView);

            string incrementString = ParametroController.GetParametroValor("PreciosClientes");
            if (!string.IsNullOrEmpty(incrementString))
            {
                // Spaces are stripped before splitting, so "5, 10,15" becomes 5, 10 and 15; a
                // value that double.Parse cannot read, including an empty entry from a trailing
                // comma, throws out of the constructor.
                string[] incrementStringArray = incrementString.Replace(" ", string.Empty).Split(',');
                increments = new double[incrementStringArray.Length];
                for (int i = 0; i < incrementStringArray.Length; i++)
                {
                    increments[i] = double.Parse(incrementStringArray[i]);
                }
            }
            else
            {
                // A missing or empty parameter falls back to a single 10% option.
                increments = new double[] { 10 };
            }

            View cancelButton = layoutView.FindViewById(Resource.Id.cancelImageView);
            View okButton = layoutView.FindViewById(Resource.Id.okImageView);
            incrementAutoComplete = layoutView.FindViewById<AutoCompleteTextView>(Resource.Id.incrementAutoComplete);
            RadioGroup priceForRadioGroup = layoutView.FindViewById<RadioGroup>(Resource.Id.priceForRadioGroup);

            UserPreferencesController userPreferences = UserPreferencesController.GetLocalData();
            // The percentage field's visibility follows the stored multiplier being above 1,
            // matching the radio button checked below.
            incrementAutoComplete.GetAncester<Google.Android.Material.TextField.TextInputLayout>().SetGone(!(userPreferences.PriceAdjustment > 1));
            // The stored multiplier is kept as it is rather than recomputed from the index, so OK
            // without changes saves the same value.
            priceAdjustment = userPreferences.PriceAdjustment;
            // A stored index beyond the current list, for example 3 when the parameter now has two
            // entries, falls back to 0 so that GetItem below stays in range.
            priceAdjustmentIndex = userPreferences.PriceAdjustmentIndex >= increments.Length ? (byte)0 : userPreferences.PriceAdjustmentIndex;
            priceForRadioGroup.Check(userPreferences.PriceAdjustment > 1 ? Resource.Id.increaseRadioButton : Resource.Id.decreaseRadioButton);

            this.successCallback = successCallback;
            // ********************************
            // Inicializa el autocomplete de incremento y decremento
            // ********************************
            ArrayAdapter<string> incrementAdapter = new ArrayAdapter<string>(Context, Resource.Layout.autocomplete_item, Array.ConvertAll(increments, item => { return $"{item}%"; }));
            incrementAutoComplete.Adapter = incrementAdapter;
            incrementAutoComplete.InputType = Android.Text.InputTypes.Null;
            // Shows the label for the restored index without filtering, for example "10%" for
            // index 0 of the default list.
            incrementAutoComplete.SetText(incrementAutoComplete.Adapter.GetItem(priceAdjustmentIndex).ToString(), false);

            cancelButton.Click += CancelButton_Click;
            incrementAutoComplete.ItemClick += IncrementAutoComplete_ItemClick;
            priceForRadioGroup.CheckedChange += PriceForRadioGroup_CheckedChange;
            okButton.Click += SaveButton_Click;
            Show();
        }

        public override AlertDialog Create()
        {
            // Back presses and outside touches cannot dismiss the dialog, so the caller hears back
            // only through the Cancel or OK handlers.
            SetCancelable(false);
            alertDialog = base.Create();
            return alertDialog;
        }

        private void CancelarListener()
        {
            successCallback?.Invoke(RespuestaDialogoConfirmacionEnum.Cancelar);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "CancelButton" },
            });

            successCallback?.Invoke(RespuestaDialogoConfirmacionEnum.Cancelar);
            alertDialog.Dismiss();
        }

        private void IncrementAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "IncrementAutoComplete" },
            });

            // Position 1 of [5, 10, 15] gives 1 + 10 * 0.01 = 1.1.
            priceAdjustment = 1 + (increments[e.Position] * 0.01);
            priceAdjustmentIndex = (byte)e.Position;
        }

        private void PriceForRadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "PriceForRadioGroup" },
            });

            // Choosing increase reapplies the remembered percentage; the other option hides the
            // field and sets the multiplier to 1 without losing the index.
            if (e.CheckedId == Resource.Id.increaseRadioButton)
            {
                incrementAutoComplete.GetAncester<Google.Android.Material.TextField.TextInputLayout>().SetGone(false);
                priceAdjustment = 1 + (increments[priceAdjustmentIndex] * 0.01);
            }
            else
            {
                incrementAutoComplete.GetAncester<Google.Android.Material.TextField.TextInputLayout>().SetGone(true);
                priceAdjustment = 1;
            }
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "SaveButton" },
            });

            // Registrar funcionalidad para el analitico
            if (priceAdjustment == 1)
            {
                // Functionality 4 is logged for an unchanged price and 3 for an increase; its
                // outcome is only written to the console and does not affect the save below.
                RegisterFuncionality(4);
            }
            else
            {
                RegisterFuncionality(3);
            }

            //Guardar localmente la preferencia seleccionada
            UserPreferencesController userPreferences = UserPreferencesController.GetLocalData();
            userPreferences.PriceAdjustment = priceAdjustment;
            // The index is saved as well so that the next opening restores the same drop-down
            // entry.
            userPreferences.PriceAdjustmentIndex = priceAdjustmentIndex;
            userPreferences.SaveLocal();

            successCallback?.Invoke(RespuestaDialogoConfirmacionEnum.Aceptar);
            alertDialog.Dismiss();
        }

        private void RegisterFuncionality(int funcionalityId)
        {
            FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId, (requestStatus, message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    Console.WriteLine($"Register FuncionalityId: {funcionalityId}. Success message: {message} ");
                }
                else
                {
                    Console.Error.WriteLine($"Register Funcionality: {funcionalityId}.Fail message: {message} ");
                }
            });
        }
    }
}
