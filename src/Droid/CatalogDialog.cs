/*
 * Shows a modal picker where the user chooses a catalog from the locally stored list and types a
 * page number, then returns that pair through a callback. The constructor inflates the layout,
 * preloads the given catalog and page, wires the handlers and shows itself. Show builds the dialog
 * through the Create override, which keeps the AlertDialog so the handlers can dismiss it. Picking
 * an item sets currentCatalog, editing a field clears that field's error, and OK runs ValidarDatos
 * before invoking the callback with the catalog id and the parsed page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    public class CatalogDialog : AlertDialog.Builder
    {
        /// <summary>
        /// Receives the chosen catalog id and page after a valid OK; it may be null, and then OK
        /// only closes the dialog.
        /// </summary>
        private readonly Action<long, int> successCallback;
        private readonly EditText pageEditText;
        private readonly LinearLayout progressBarLinearLayout;
        private AutoCompleteTextView catalogAutoComplete;
        private AlertDialog alertDialog;
        /// <summary>
        /// Catalog currently selected; it stays null until the preset id matches a stored catalog
        /// or the user picks one, and while it is null OK is rejected.
        /// </summary>
        private CatalogController currentCatalog;
        /// <summary>
        /// Source list for the drop-down; its order matches the adapter's rows, which lets a
        /// clicked position index it directly.
        /// </summary>
        private List<CatalogController> catalogos;

        public CatalogDialog(Context context, long catalogId, int catalogPage, Action<long, int> successCallback = null) : base(context)
        {
            View layoutView = LayoutInflater.From(context).Inflate(Resource.Layout.catalog, null);
            SetView(layoutView);

            View cancelButton = layoutView.FindViewById(Resource.Id.cancelImageView);
            progressBarLinearLayout = layoutView.FindViewById<LinearLayout>(Resource.Id.progressBarLinearLayout);
            View okButton = layoutView.FindViewById(Resource.Id.okImageView);
            catalogAutoComplete = layoutView.FindViewById<AutoCompleteTextView>(Resource.Id.catalogAutoComplete);
            pageEditText = layoutView.FindViewById<EditText>(Resource.Id.pageEditText);

            progressBarLinearLayout.Visibility = ViewStates.Gone;
            // A page of 0 or less leaves the field empty instead of showing the number.
            pageEditText.Text = catalogPage > 0 ? catalogPage.ToString() : null;
            this.successCallback = successCallback;

            // With no input type the field cannot be typed into, so its value comes from picking
            // an item or from SetText.
            catalogAutoComplete.InputType = Android.Text.InputTypes.Null;
            catalogos = CatalogController.GetAllLocalData();
            // With no stored catalogs no adapter is attached and currentCatalog stays null, so OK
            // shows the catalog error.
            if (catalogos?.Count > 0)
            {
                // An id that is not in the list yields null, and SetText below then leaves the
                // field empty.
                currentCatalog = catalogos.Where(p => p.Id == catalogId).FirstOrDefault();

                ArrayAdapter<string> catalogosAdapter = new ArrayAdapter<string>(Context, Resource.Layout.autocomplete_item, catalogos.ConvertAll(item => item.Nombre));
                catalogAutoComplete.Adapter = catalogosAdapter;
                // Passing false sets the text without filtering, so the drop-down does not open
                // when the dialog is built.
                catalogAutoComplete.SetText(currentCatalog?.Nombre, false);
            }

            // Handlers are attached after the initial text is set, so preloading does not fire the
            // error-clearing TextChanged handlers.
            cancelButton.Click += CancelButton_Click;
            catalogAutoComplete.ItemClick += CatalogAutoComplete_ItemClick;
            okButton.Click += SaveButton_Click;
            catalogAutoComplete.TextChanged += ErrorCleanCatalogoEditText_TextChanged;
            pageEditText.TextChanged += ErrorCleanPaginaEditText_TextChanged;
            Show();
        }

        /// <summary>
        /// Show in the constructor creates the dialog through this override, so alertDialog is
        /// assigned before any button can be pressed.
        /// </summary>
        public override AlertDialog Create()
        {
            alertDialog = base.Create();
            return alertDialog;
        }

        /// <summary>
        /// Remueve el mensaje de error del componente mencionado. Método vigilante del evento TextChanged del componente catálogo.
        /// </summary>
        /// <param name="sender"> Componente que envía la señal de cambio de texto</param>
        /// <param name="e"></param>
        private void ErrorCleanCatalogoEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            catalogAutoComplete.GetAncester<Google.Android.Material.TextField.TextInputLayout>().Error = null;
        }

        /// <summary>
        /// Remueve el mensaje de error del componente mencionado. Método vigilante del evento TextChanged del componente página.
        /// </summary>
        /// <param name="sender"> Componente que envía la señal de cambio de texto</param>
        /// <param name="e"></param>
        private void ErrorCleanPaginaEditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            pageEditText.GetAncester<Google.Android.Material.TextField.TextInputLayout>().Error = null;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "CancelButton" },
            });

            alertDialog.Dismiss();
        }

        private void CatalogAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
            {
                {"sender", "CatalogAutoComplete" },
            });

            // Rows were built from catalogos in the same order, so the clicked position maps to
            // the same index; for example, position 2 selects catalogos[2].
            currentCatalog = catalogos[e.Position];
        }

        /// <summary>
        /// Indentifica el evento de boton OK presionado
        /// </summary>
        /// <param name="sender"> Objeto que envia la señal del evento</param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (ValidarDatos())
            {
                AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object>
                {
                    {"sender", "SaveButton" },
                });

                // ValidarDatos has already accepted this text; if parsing still fails, currentPage
                // is 0.
                int.TryParse(pageEditText.Text, out int currentPage);

                // currentCatalog is non-null here because validation checked it; a catalog with no
                // Id is reported as 0.
                successCallback?.Invoke(currentCatalog.Id.GetValueOrDefault(), currentPage);
                alertDialog.Dismiss();
            }
        }

        private bool ValidarDatos()
        {
            // Both checks run without returning early, so a missing catalog and a bad page can
            // show their errors at the same time.
            bool success = true;

            if (currentCatalog == null)
            {
                catalogAutoComplete.GetAncester<Google.Android.Material.TextField.TextInputLayout>().Error = "Selecciona un catálogo.";
                success = false;
            }

            if (!pageEditText.Text.IsValidInteger())
            {
                pageEditText.GetAncester<Google.Android.Material.TextField.TextInputLayout>().Error = "Escribe una página válida.";
                success = false;
            }

            return success;
        }

        private void GetRemoteData()
        {
            progressBarLinearLayout.SetGone(false);
            CatalogController.GetRemoteData((requestStatus, message) =>
            {
                progressBarLinearLayout.SetGone(true);
                if (requestStatus == RequestStatusEnum.Success)
                {
                    catalogos = CatalogController.GetAllLocalData();
                    if(currentCatalog == null)
                    {
                        if (catalogos?.Count > 0)
                        {
                            currentCatalog = catalogos[0];
                        }
                    }
                   
                    ArrayAdapter<string> catalogosAdapter = new ArrayAdapter<string>(Context, Resource.Layout.autocomplete_item, catalogos.ConvertAll(item => item.Nombre));
                    catalogAutoComplete.Adapter = catalogosAdapter;
                    catalogAutoComplete.SetText(currentCatalog?.Nombre, false);
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                }
            });
        }
    }
}
