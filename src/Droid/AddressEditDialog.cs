/*
 * Builds and immediately shows a dialog for creating or editing an address held by an
 * AddressController. The constructor inflates the layout, copies the controller's values into the
 * fields and wires handlers. Typing a five-character postal code, or opening the dialog with one,
 * asks ZipCodeController for matching places, and the reply fills country, state, city and the
 * colony dropdown. codigoPostalAnterior remembers the last code handled so the same code is not
 * requested twice, and ReiniciarCamposCiudad clears the looked-up fields whenever the code is
 * incomplete or the lookup fails. Saving validates the fields, writes them back into the
 * controller and sends it remotely; the dialog closes and successCallback runs only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.TextField;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Services;
using Plugin.Connectivity;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Extends the builder rather than the dialog itself, so the AlertDialog that Show builds is
    /// caught in Create and later used for dismissing.
    /// </summary>
    public class AddressEditDialog : AlertDialog.Builder
    {
        /// <summary>
        /// Called with the address nickname after a successful remote save; may be null, in which
        /// case nothing is notified.
        /// </summary>
        readonly Action<string> successCallback;
        /// <summary>
        /// The controller being edited, or a new empty one when none is passed; SaveAddress
        /// overwrites its properties in place before the remote call is made.
        /// </summary>
        readonly AddressController address;
        readonly AutoCompleteTextView neighborhoodAutoComplete;
        readonly EditText addressEditText, buildingNumberEditText, cityEditText, countryEditText, doorNumberEditText, nameEditText, phoneEditText, referencesEditText, stateEditText, zipCodeEditText;
        readonly TextView titleTextView;
        readonly LinearLayout progressBarLinearLayout;
        readonly View saveButton;
        /// <summary>
        /// Null until Create runs during Show; the cancel button and a successful save both dismiss
        /// through it.
        /// </summary>
        AlertDialog alertDialog;
        /// <summary>
        /// Places from the last successful postal code lookup; the dropdown adapter is built from
        /// this list in the same order, so a dropdown position indexes straight into it.
        /// </summary>
        List<ZipCodeController> zipCodes;
        /// <summary>
        /// Last postal code text acted on, compared in GetRemoteZipCode to skip repeat lookups; it
        /// starts null, so the constructor's first call goes ahead.
        /// </summary>
        string codigoPostalAnterior;

        public AddressEditDialog(Context context, AddressController address = null, Action<string> successCallback = null) : base(context)
        {
            View modalDireccionCompleta = LayoutInflater.From(context).Inflate(Resource.Layout.modal_direccion_completa, null);
            SetView(modalDireccionCompleta);

            View cancelarButton = modalDireccionCompleta.FindViewById(Resource.Id.cancelarButton);
            progressBarLinearLayout = modalDireccionCompleta.FindViewById<LinearLayout>(Resource.Id.progressBarLinearLayout);
            saveButton = modalDireccionCompleta.FindViewById(Resource.Id.saveButton);

            neighborhoodAutoComplete = modalDireccionCompleta.FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextView_colonia);
            addressEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_calle);
            buildingNumberEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_numExt);
            cityEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_ciudad);
            countryEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_pais);
            doorNumberEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_numInt);
            nameEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_nombre);
            phoneEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_telefono);
            referencesEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_referencias);
            stateEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_estado);
            zipCodeEditText = modalDireccionCompleta.FindViewById<EditText>(Resource.Id.editText_cp);
            titleTextView = modalDireccionCompleta.FindViewById<TextView>(Resource.Id.titleTextView);

            // Hidden until a lookup or a save is in flight.
            progressBarLinearLayout.Visibility = ViewStates.Gone;

            this.successCallback = successCallback;
            this.address = address ?? new AddressController();

            addressEditText.Text = this.address.Address1;
            buildingNumberEditText.Text = this.address.BuildingNumber;
            cityEditText.Text = this.address.City;
            countryEditText.Text = this.address.Country;
            doorNumberEditText.Text = this.address.DoorNumber;
            nameEditText.Text = this.address.AddressNickName;
            phoneEditText.Text = this.address.PhoneNumber;
            referencesEditText.Text = this.address.Address3;
            stateEditText.Text = this.address.State;
            zipCodeEditText.Text = this.address.PostalCode;
            // InputType Null keeps the keyboard from opening on the colony field, so a colony is
            // picked from the dropdown; SetText with false sets the text without filtering the
            // dropdown.
            neighborhoodAutoComplete.InputType = InputTypes.Null;
            neighborhoodAutoComplete.SetText(this.address.Colony, false);

            // An empty AddressId marks a new address: it selects the new-address title and leaves
            // the nickname editable, while an existing address keeps its nickname fixed.
            titleTextView.SetText(string.IsNullOrEmpty(this.address.AddressId) ? Resource.String.DireccionNueva : Resource.String.DireccionEditar);
            nameEditText.Enabled = string.IsNullOrEmpty(this.address.AddressId);

            // Handlers are attached only after the fields are filled, so the initial values fire
            // no TextChanged handler; the postal code lookup is started explicitly below instead.
            cancelarButton.Click += CancelButton_Click;
            neighborhoodAutoComplete.ItemClick += NeighborhoodAutoComplete_ItemClick;
            saveButton.Click += SaveButton_Click;
            zipCodeEditText.FocusChange += ZipCodeEditText_FocusChange;

            // Each TextChanged handler removes the error that ValidarDireccion put on its field's
            // TextInputLayout as soon as the user edits that field.
            nameEditText.TextChanged += ErrorCleanNameEditText_TextChanged;
            phoneEditText.TextChanged += ErrorCleanPhoneEditText_TextChanged;
            zipCodeEditText.TextChanged += ErrorCleanZipCodeEditText_TextChanged;
            countryEditText.TextChanged += ErrorCleanCountryEditText_TextChanged;
            stateEditText.TextChanged += ErrorCleanStateEditText_TextChanged;
            cityEditText.TextChanged += ErrorCleanCityEditText_TextChanged;
            neighborhoodAutoComplete.TextChanged += ErrorCleanColonyEditText_TextChanged;
            addressEditText.TextChanged += ErrorCleanAdressEditText_TextChanged;
            buildingNumberEditText.TextChanged += ErrorCleanBuildingNumberEditText_TextChanged;

            // Opening with a five-character code fetches its places; any other code clears
            // country, state, city and colony.
            GetRemoteZipCode();

            // Showing from the constructor means callers only need to create the object to display
            // the dialog.
            Show();
        }

        /// <summary>
        /// Builder.Show calls Create, so this override captures the exact dialog that ends up on
        /// screen.
        /// </summary>
        public override AlertDialog Create()
        {
            alertDialog = base.Create();

            return alertDialog;
        }

        void ErrorCleanNameEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            nameEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanPhoneEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            phoneEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanZipCodeEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Reaching exactly five characters starts a lookup with zipFocus true, which returns
            // focus to this field once the request has re-enabled it; e.g. typing the fifth digit
            // of 12345 fetches, while a sixth digit does not.
            if (zipCodeEditText.Text.Length == 5)
            {
                GetRemoteZipCode(true);
            }
            zipCodeEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanCountryEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            countryEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanStateEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            stateEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanCityEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            cityEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanColonyEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            neighborhoodAutoComplete.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanAdressEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            addressEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void ErrorCleanBuildingNumberEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            buildingNumberEditText.GetAncester<TextInputLayout>().Error = null;
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Logs the press before closing; alertDialog is already set because the dialog is
            // visible.
            AppAnalytics.Instance.LogEvent(AppAnalytics.Event.ButtonPressed, new Dictionary<object, object> { { AppAnalytics.Param.Sender, "CancelButton" } });
            alertDialog.Dismiss();
        }

        void NeighborhoodAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent(AppAnalytics.Event.ButtonPressed, new Dictionary<object, object> { { AppAnalytics.Param.Sender, "NeighborhoodAutoComplete" } });
            // e.Position indexes zipCodes, which matches the adapter order built in
            // GetRemoteZipCode; country, state and city are copied from the chosen place, while
            // the dropdown itself puts the colony text in the field.
            var item = zipCodes[e.Position];
            countryEditText.Text = item?.Country;
            stateEditText.Text = item?.State;
            cityEditText.Text = item.City;
        }

        void SaveButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent(AppAnalytics.Event.ButtonPressed, new Dictionary<object, object> { { AppAnalytics.Param.Sender, "SaveButton" } });
            SaveAddress();
        }

        void ZipCodeEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Losing focus with fewer than five characters records the partial code and clears the
            // looked-up fields; e.g. leaving 1234 stores it, so typing 12345 afterwards differs
            // and fetches again.
            if (!e.HasFocus && zipCodeEditText.Text.Length < 5)
            {//perdio el foco, cp incompleto
                codigoPostalAnterior = zipCodeEditText.Text;
                ReiniciarCamposCiudad();
            }
        }

        void GetRemoteZipCode(bool zipFocus = false)
        {
            // Skips the whole method when the text equals the last code handled; e.g. after a
            // lookup for 12345, another call with 12345 does nothing.
            if (codigoPostalAnterior != zipCodeEditText.Text)
            {
                codigoPostalAnterior = zipCodeEditText.Text;
                // Only a five-character code is looked up; anything shorter or longer clears the
                // dependent fields.
                if (zipCodeEditText.Text.Length == 5)
                {
                    progressBarLinearLayout.Visibility = ViewStates.Visible;
                    // The field stays disabled while the request runs, so the code cannot change
                    // before its reply arrives; the callback re-enables it on both outcomes.
                    zipCodeEditText.Enabled = false;
                    ZipCodeController.GetRemoteDataForZipCode(zipCodeEditText.Text, (requestStatus, message, list) =>
                    {
                        // The colony shown before the reply is kept here because
                        // ReiniciarCamposCiudad clears it, which lets an existing address keep its
                        // colony when the new list still contains it.
                        string coloniaSeleccionada = neighborhoodAutoComplete.Text;
                        ReiniciarCamposCiudad();
                        if (requestStatus == RequestStatusEnum.Success)
                        {

                            zipCodes = list;

                            if (zipCodes?.Count > 0)
                            {

                                // The first place fills country, state and city; the colony falls
                                // back to the first place's colony when the earlier choice is not
                                // in the list.
                                countryEditText.Text = zipCodes[0].Country;
                                stateEditText.Text = zipCodes[0].State;
                                cityEditText.Text = zipCodes[0].City;
                                if (zipCodes.Where(p => p.Colony == coloniaSeleccionada).Count() == 0)
                                {
                                    neighborhoodAutoComplete.SetText(zipCodes[0].Colony, false);

                                }
                                else
                                {
                                    neighborhoodAutoComplete.SetText(coloniaSeleccionada, false);
                                }
                            }

                            // The dropdown lists colony names in zipCodes order, which
                            // NeighborhoodAutoComplete_ItemClick relies on when mapping a position
                            // back to a place.
                            var adapter = new ArrayAdapter<string>(Context, Resource.Layout.dropdown_row, zipCodes?.ConvertAll(item => item.Colony));

                            neighborhoodAutoComplete.Adapter = adapter;
                        }
                        else
                        {
                            // A failed lookup leaves every looked-up field empty and reports the
                            // status and message in an alert.
                            ReiniciarCamposCiudad();
                            AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message);
                        }
                        zipCodeEditText.Enabled = true;
                        progressBarLinearLayout.Visibility = ViewStates.Gone;

                        // Only lookups started by typing pass true here; the constructor's call
                        // leaves focus alone.
                        if (zipFocus)
                        {
                            zipCodeEditText.RequestFocus();
                        }
                    });

                }
                else
                {
                    ReiniciarCamposCiudad();
                }
            }
        }

        /// <summary>
        /// Clears country, city, state and colony and drops the dropdown adapter, so no colony can
        /// be picked for a code without a lookup result; setting these texts also fires their
        /// error-clearing handlers.
        /// </summary>
        void ReiniciarCamposCiudad()
        {
            countryEditText.Text = string.Empty;
            cityEditText.Text = string.Empty;
            stateEditText.Text = string.Empty;
            neighborhoodAutoComplete.SetText(string.Empty, false);
            neighborhoodAutoComplete.Adapter = null;
        }

        void SaveAddress()
        {
            // Nothing is written or sent unless every check passes; otherwise the failing fields
            // just show their errors.
            if (ValidarDireccion())
            {

                // The controller's properties are set from the fields first, because the remote
                // request is made from the controller itself.
                address.Address1 = addressEditText.Text;
                address.Address3 = referencesEditText.Text;
                address.AddressNickName = nameEditText.Text;
                address.BuildingNumber = buildingNumberEditText.Text;
                address.City = cityEditText.Text;
                address.Colony = neighborhoodAutoComplete.Text;
                address.Country = countryEditText.Text;
                address.DoorNumber = doorNumberEditText.Text;
                address.State = stateEditText.Text;
                address.PhoneNumber = phoneEditText.Text;
                address.PostalCode = zipCodeEditText.Text;

                // Save stays disabled and progress visible until the callback runs, so a second
                // submit cannot start while the first is pending; both outcomes restore them.
                saveButton.Enabled = false;
                progressBarLinearLayout.Visibility = ViewStates.Visible;
                address.CreateOrUpdateRemoteData((requestStatus, message) =>
                {
                    if (requestStatus == RequestStatusEnum.Success)
                    {
                        // A null server message falls back to a fixed confirmation text; the
                        // callback gets the saved nickname and the dialog closes, while a failure
                        // keeps it open for another try.
                        AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message ?? "La dirección se ha guardado exitosamente.");
                        successCallback?.Invoke(address.AddressNickName);
                        alertDialog.Dismiss();
                    }
                    else
                    {
                        AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message);
                    }
                    progressBarLinearLayout.Visibility = ViewStates.Gone;
                    saveButton.Enabled = true;
                });

            }
        }

        bool ValidarDireccion()
        {
            // Every check runs instead of returning at the first failure, so all invalid fields
            // show their errors together. Nickname, postal code, country, state, city, colony,
            // street and building number must be non-empty; door number and references are not
            // checked.
            bool valid = true;
            if (string.IsNullOrEmpty(nameEditText.Text))
            {
                nameEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

            //campos opcionales
            if (!string.IsNullOrEmpty(phoneEditText.Text) && !Garrino.Mobile.Extensions.IsValidInteger(phoneEditText.Text))
            {
                phoneEditText.GetAncester<TextInputLayout>().Error = "Escribe un teléfono válido.";
                valid = false;
            }

            if (string.IsNullOrEmpty(zipCodeEditText.Text))
            {
                zipCodeEditText.GetAncester<TextInputLayout>().Error = "Este campo no debe estar vacío.";
                valid = false;
            }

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
