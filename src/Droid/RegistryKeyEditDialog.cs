/*
 * Builds and shows a form for creating or updating a taxpayer's RFC record with its fiscal
 * address, then sends the edits through RegistryKeyController. A five-digit zip code asks
 * ZipCodeController for its locations. The first result fills country, state and city, and the
 * returned colonies are offered in a dropdown; a short or failed zip code clears those fields.
 * Saving first runs ValidarRFC, which marks every failing field, then copies the form into the
 * record and calls CreateOrUpdateRemoteData in add or update mode. Both buttons dismiss the
 * AlertDialog that Create stores while Show runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using Garrino.Mobile.Controllers;
using Newtonsoft.Json;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Diálogo para modificar los datos del RFC del contribuyente.
    /// </summary>
    public class RegistryKeyEditDialog : AlertDialog.Builder
    {
        /// <summary>
        /// Set by the Create override, which Show calls, and used by the cancel button and by a
        /// successful save to close the dialog.
        /// </summary>
        AlertDialog alertDialog;

        Action successCallback;

        AutoCompleteTextView neighborhoodAutoComplete;

        EditText registeredNameEditText;

        EditText registryKeyEditText;

        EditText addressEditText;

        EditText buildingNumberEditText;

        EditText cityEditText;

        EditText countryEditText;

        EditText doorNumberEditText;

        EditText phoneEditText;

        EditText stateEditText;

        EditText zipCodeEditText;

        /// <summary>
        /// The record being edited: the caller's instance when one is given, otherwise a new empty
        /// one. Save writes the form back into this same object.
        /// </summary>
        RegistryKeyController registryKey;

        TextView titleTextView;

        LinearLayout progressBarLinearLayout;

        View saveButton;

        /// <summary>
        /// Results of the last zip code lookup. ItemClick indexes this list by the clicked dropdown
        /// position, so it must stay in the same order as the adapter's colony list.
        /// </summary>
        List<ZipCodeController> zipCodes;

        /// <summary>
        /// The zip code text that was last handled. GetRemoteZipCode skips any text equal to this,
        /// so the same code is not looked up twice in a row.
        /// </summary>
        string codigoPostalAnterior;

        /// <summary>
        /// True when the record has no RFC, its key: the same test that picks the title.
        /// </summary>
        bool agregar;

        Context context;
        /// <summary>
        /// Crea una instancia y muestra la interfaz de edición para los datos de un
        /// <see cref="RegistryKeyController"/>. Si no se especifica un registro, se inicializará
        /// uno vacío.
        /// </summary>
        /// <param name="registryKey">Registro para mostrar los datos iniciales; si se omite, se mostrará vacío.</param>
        /// <param name="successCallback">Callback para cuando el registro se actualizó exitosamente.</param>
        public RegistryKeyEditDialog(Context context, RegistryKeyController registryKey = null, Action successCallback = null) : base(context)
        {
            this.context = context;

            var view = LayoutInflater.From(context).Inflate(Resource.Layout.dialog_edit_registry_key, null);
            SetView(view);

            var CancelButton = view.FindViewById(Resource.Id.CancelButton);
            progressBarLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.ProgressBarLinearLayout);
            saveButton = view.FindViewById(Resource.Id.SaveButton);
            registeredNameEditText = view.FindViewById<EditText>(Resource.Id.RegisteredNameEditText);
            registryKeyEditText = view.FindViewById<EditText>(Resource.Id.RegistryKeyEditText);
            titleTextView = view.FindViewById<TextView>(Resource.Id.TitleTextView);
            neighborhoodAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.NeighborhoodAutoComplete);
            addressEditText = view.FindViewById<EditText>(Resource.Id.AddressEditText);
            buildingNumberEditText = view.FindViewById<EditText>(Resource.Id.BuildingNumberEditText);
            cityEditText = view.FindViewById<EditText>(Resource.Id.CityEditText);
            countryEditText = view.FindViewById<EditText>(Resource.Id.CountryEditText);
            doorNumberEditText = view.FindViewById<EditText>(Resource.Id.DoorNumberEditText);
            phoneEditText = view.FindViewById<EditText>(Resource.Id.PhoneEditText);
            stateEditText = view.FindViewById<EditText>(Resource.Id.StateEditText);
            zipCodeEditText = view.FindViewById<EditText>(Resource.Id.ZipCodeEditText);
            progressBarLinearLayout.Visibility = ViewStates.Gone;

            this.successCallback = successCallback;
            this.registryKey = registryKey ?? new RegistryKeyController();
            // Fields are filled before the TextChanged handlers are attached below. Loading a
            // five-digit zip code here therefore starts no lookup; the explicit GetRemoteZipCode
            // call near the end does that.
            registeredNameEditText.Text = this.registryKey.AddressNickName;
            registryKeyEditText.Text = this.registryKey.RfcCode;
            zipCodeEditText.Text = this.registryKey.PostalCode;
            countryEditText.Text = this.registryKey.Country;
            stateEditText.Text = this.registryKey.State;
            cityEditText.Text = this.registryKey.City;
            neighborhoodAutoComplete.Text = this.registryKey.Colony;
            addressEditText.Text = this.registryKey.Address1;
            buildingNumberEditText.Text = this.registryKey.BuildingNumber;
            doorNumberEditText.Text = this.registryKey.DoorNumber;
            phoneEditText.Text = this.registryKey.PhoneNumber;

            titleTextView.SetText(!string.IsNullOrEmpty(this.registryKey.RfcCode) ? Resource.String.edit_registry_key : Resource.String.add_registry_key);

            // Add mode, like the title above, is decided by the RFC, which keys the record.
            agregar = string.IsNullOrEmpty(this.registryKey.RfcCode);

            CancelButton.Click += CancelButton_Click;
            saveButton.Click += SaveButton_Click;

            neighborhoodAutoComplete.ItemClick += NeighborhoodAutoComplete_ItemClick;
            // With no input type the colony field cannot be typed into, so its value comes from a
            // lookup result or a dropdown choice.
            neighborhoodAutoComplete.InputType = InputTypes.Null;
            // Leaving the zip code field with fewer than five characters clears the city fields;
            // see ZipCodeEditText_FocusChange.
            zipCodeEditText.FocusChange += ZipCodeEditText_FocusChange;

            // Each of these handlers removes the error that ValidarRFC set on the field's
            // TextInputLayout as soon as the user edits it.
            registeredNameEditText.TextChanged += ErrorCleanNameEditText_TextChanged;
            registryKeyEditText.TextChanged += ErrorCleanRFCEditText_TextChanged;
            phoneEditText.TextChanged += ErrorCleanPhoneEditText_TextChanged;
            zipCodeEditText.TextChanged += ErrorCleanZipCodeEditText_TextChanged;
            countryEditText.TextChanged += ErrorCleanCountryEditText_TextChanged;
            stateEditText.TextChanged += ErrorCleanStateEditText_TextChanged;
            cityEditText.TextChanged += ErrorCleanCityEditText_TextChanged;
            neighborhoodAutoComplete.TextChanged += ErrorCleanColonyEditText_TextChanged;
            addressEditText.TextChanged += ErrorCleanAdressEditText_TextChanged;
            buildingNumberEditText.TextChanged += ErrorCleanBuildingNumberEditText_TextChanged;

            // Runs the lookup for the loaded zip code. For example, an existing record with
            // "12345" gets its country, state and city refreshed and its colony kept if the
            // service still lists it. An empty or short zip code instead clears those fields,
            // because the null starting value of codigoPostalAnterior differs from any text.
            GetRemoteZipCode();            

            Show();
        }

        /// <summary>
        /// Keeps the built dialog so the button handlers can dismiss it.
        /// </summary>
        public override AlertDialog Create()
        {
            alertDialog = base.Create();
            return alertDialog;
        }

        private void ErrorCleanNameEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            registeredNameEditText.GetAncester<TextInputLayout>().Error = null;
        }

        private void ErrorCleanRFCEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            registryKeyEditText.GetAncester<TextInputLayout>().Error = null;
        }


        private void ErrorCleanPhoneEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            phoneEditText.GetAncester<TextInputLayout>().Error = null;
        }

        /// <summary>
        /// Reaching exactly five characters starts a lookup with zipFocus set. The field is
        /// disabled while the request runs, so the callback returns focus to it afterwards.
        /// </summary>
        private void ErrorCleanZipCodeEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (zipCodeEditText.Text.Length == 5)
            {
                GetRemoteZipCode(true);
            }            
            zipCodeEditText.GetAncester<TextInputLayout>().Error = null;
        }
        private void ErrorCleanCountryEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            countryEditText.GetAncester<TextInputLayout>().Error = null;
        }

        private void ErrorCleanStateEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            stateEditText.GetAncester<TextInputLayout>().Error = null;
        }
        private void ErrorCleanCityEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            cityEditText.GetAncester<TextInputLayout>().Error = null;
        }
        private void ErrorCleanColonyEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            neighborhoodAutoComplete.GetAncester<TextInputLayout>().Error = null;
        }
        private void ErrorCleanAdressEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            addressEditText.GetAncester<TextInputLayout>().Error = null;
        }

        private void ErrorCleanBuildingNumberEditText_TextChanged(object sender, TextChangedEventArgs e)
        {
            buildingNumberEditText.GetAncester<TextInputLayout>().Error = null;
        }
        /// <summary>
        /// Leaving the field with a partial code, for example "123", records it as handled and
        /// clears country, state, city and colony. A lookup never fills them for a code that short.
        /// </summary>
        private void ZipCodeEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                if (zipCodeEditText.Text.Length < 5)
                {
                    codigoPostalAnterior = zipCodeEditText.Text;
                    ReiniciarCamposCiudad();
                }
            }
        }

        /// <summary>
        /// Looks up the zip code only when its text changed since the last call. A five-digit code
        /// shows the progress bar and disables the zip field until the asynchronous callback runs;
        /// any other changed length just clears the city fields. zipFocus asks the callback to give
        /// the zip field focus again.
        /// </summary>
        private void GetRemoteZipCode(bool zipFocus = false)
        {
            if (codigoPostalAnterior != zipCodeEditText.Text)
            {
                codigoPostalAnterior = zipCodeEditText.Text;
                if (zipCodeEditText.Text.Length == 5)
                {
                    progressBarLinearLayout.Visibility = ViewStates.Visible;
                    zipCodeEditText.Enabled = false;

                    ZipCodeController.GetRemoteDataForZipCode(zipCodeEditText.Text, (requestStatus, message, list) =>
                    {
                        // The current colony is read before ReiniciarCamposCiudad empties it, so a
                        // choice still valid for the new zip code can be restored.
                        var coloniaSeleccionada = neighborhoodAutoComplete.Text;
                        ReiniciarCamposCiudad();

                        if (requestStatus == Data.RequestStatusEnum.Success)
                        {
                            zipCodes = list;
                            // The `?.Count > 0` test treats both a null and an empty result list
                            // as nothing to fill.
                            if (zipCodes?.Count > 0)
                            {
                                countryEditText.Text = zipCodes[0].Country;
                                stateEditText.Text = zipCodes[0].State;
                                cityEditText.Text = zipCodes[0].City;

                                // Keeps the previous colony if any result has exactly that name;
                                // otherwise the first result's colony is used. For example, with
                                // "Centro" selected and results "Norte", "Centro", the field stays
                                // "Centro". Passing false to SetText sets the text without
                                // filtering, so the dropdown does not pop open.
                                if (zipCodes.Where(p => p.Colony == coloniaSeleccionada).Count() == 0)
                                    neighborhoodAutoComplete.SetText(zipCodes[0].Colony, false);
                                else
                                    neighborhoodAutoComplete.SetText(coloniaSeleccionada, false);
                            }
                            // The adapter lists the colonies in zipCodes order, and ItemClick
                            // depends on that order.
                            var adapter = new ArrayAdapter<string>(base.Context, Resource.Layout.item_dropdown, zipCodes?.ConvertAll(item => item.Colony));
                            neighborhoodAutoComplete.Adapter = adapter;
                        }
                        else
                        {
                            // A failed request leaves the city fields empty and shows the
                            // service's message.
                            ReiniciarCamposCiudad();
                            AppAlertDialog.ShowSimpleAlert(base.Context, requestStatus, message);
                        }
                        // Runs after both outcomes, so the zip field is always usable again and
                        // the progress bar hidden once the request answers.
                        zipCodeEditText.Enabled = true;
                        progressBarLinearLayout.Visibility = ViewStates.Gone;

                        if (zipFocus)
                            zipCodeEditText.RequestFocus();
                    });

                }
                else
                {
                    ReiniciarCamposCiudad();
                }
            }
        }
        /// <summary>
        /// Fills country, state and city from the zipCodes entry at the clicked position. The
        /// dropdown itself puts the chosen colony into the text field.
        /// </summary>
        private void NeighborhoodAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>() { { "sender", "NeighborhoodAutoComplete" } });
            var zipCode = zipCodes[e.Position];
            countryEditText.Text = zipCode?.Country;
            stateEditText.Text = zipCode?.State;
            cityEditText.Text = zipCode.City;
        }

        /// <summary>
        /// Empties every field that comes from a zip code lookup. Removing the adapter stops
        /// colonies from an earlier zip code from being offered.
        /// </summary>
        private void ReiniciarCamposCiudad()
        {
            countryEditText.Text = string.Empty;
            cityEditText.Text = string.Empty;
            stateEditText.Text = string.Empty;
            // Ocultas la lista desplegable del neighborhood.
            neighborhoodAutoComplete.SetText(string.Empty, false);
            neighborhoodAutoComplete.Adapter = null;
        }
        /// <summary>
        /// Closes the dialog without saving; successCallback is not invoked.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>() { { "sender", "CancelButton" } });
            alertDialog.Dismiss();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>() { { "sender", "SaveButton" } });
            SaveRegistryKey();
        }

        /// <summary>
        /// Nothing is sent unless validation passes. The form is then copied into registryKey, and
        /// the save button stays disabled until the request answers, which blocks duplicate
        /// submissions.
        /// </summary>
        private void SaveRegistryKey()
        {
            if (ValidarRFC())
            {
                // Door number is copied like the rest but is the only text field ValidarRFC does
                // not require.
                registryKey.AddressNickName = registeredNameEditText.Text;
                registryKey.RfcCode = registryKeyEditText.Text;
                registryKey.PostalCode = zipCodeEditText.Text;
                registryKey.Country = countryEditText.Text;
                registryKey.State = stateEditText.Text;
                registryKey.City = cityEditText.Text;
                registryKey.Colony = neighborhoodAutoComplete.Text;
                registryKey.Address1 = addressEditText.Text;
                registryKey.BuildingNumber = buildingNumberEditText.Text;
                registryKey.DoorNumber = doorNumberEditText.Text;
                registryKey.PhoneNumber = phoneEditText.Text;
                saveButton.Enabled = false;
                progressBarLinearLayout.Visibility = ViewStates.Visible;

                // agregar, fixed in the constructor from whether the record had an RFC, picks
                // between create and update.
                registryKey.CreateOrUpdateRemoteData(agregar, (requestStatus, message) =>
                {
                    if (requestStatus == Data.RequestStatusEnum.Success)
                    {
                        // A success with no server message shows a default confirmation.
                        // successCallback runs before the dialog is dismissed.
                        AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message ?? "El RFC ha sido registrado exitosamente.");
                        successCallback?.Invoke();
                        alertDialog.Dismiss();
                    }
                    else
                    {
                        AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message);
                    }
                    // Reached on both outcomes, so a failed save can be retried.
                    saveButton.Enabled = true;
                    progressBarLinearLayout.Visibility = ViewStates.Gone;
                });
            }
        }

        /// <summary>
        /// Sets an error on each invalid field's TextInputLayout and returns whether the form can
        /// be saved.
        /// </summary>
        private bool ValidarRFC()
        {
            // True means every check passed. All checks run without returning early, so every
            // invalid field shows its error at once.
            var valid = true;

            if (string.IsNullOrEmpty(registeredNameEditText.Text))
            {
                registeredNameEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

            // The RFC is checked with the IsValidaRFC extension rather than only for emptiness.
            if (!registryKeyEditText.Text.IsValidaRFC())
            {
                registryKeyEditText.GetAncester<TextInputLayout>().Error = "Escribe un RFC válido.";
                valid = false;
            }

            if (string.IsNullOrEmpty(phoneEditText.Text))
            {
                phoneEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

            // Only emptiness is tested here; the five-digit length is what triggers a lookup, not
            // what validation requires.
            if (string.IsNullOrEmpty(zipCodeEditText.Text))
            {
                zipCodeEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

            // Lookups clear country, state and city for a short or failed zip code, so these
            // checks also catch a form whose lookup never succeeded, unless the user typed the
            // values.
            if (string.IsNullOrEmpty(countryEditText.Text))
            {
                countryEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }
            if (string.IsNullOrEmpty(stateEditText.Text))
            {
                stateEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }
            if (string.IsNullOrEmpty(cityEditText.Text))
            {
                cityEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }
            // The colony cannot be typed, so an empty value means no lookup result or dropdown
            // choice is in place.
            if (string.IsNullOrEmpty(neighborhoodAutoComplete.Text))
            {
                neighborhoodAutoComplete.GetAncester<TextInputLayout>().Error = "Debes seleccionar una colonia.";
                valid = false;
            }
            if (string.IsNullOrEmpty(addressEditText.Text))
            {
                addressEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

            if (string.IsNullOrEmpty(buildingNumberEditText.Text))
            {
                buildingNumberEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }


            return valid;
        }
    }
}
