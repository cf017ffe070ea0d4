/*
 * Builds and runs the user's profile screen: personal data, membership level, credit balance,
 * favorites and cart counts, default address, store and RFC, profile photo, sign-out and account
 * deletion. SetView inflates the layout, fills it from the locally stored session, wires every
 * handler and then starts one remote refresh while the pickers are filled from local data. Picker
 * handlers write the choice back into the session and save it. Store changes go to the server
 * before the session changes. Photo, sign-out and delete flows show the shared progress overlay
 * until their callbacks finish, and the notification badge follows an external event subscribed in
 * SetView and removed in OnDestroyView.
 */
using Plugin.Media;
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid.Dialogs;
using FFImageLoading;
using Google.Android.Material.FloatingActionButton;
using Plugin.Connectivity;
using static Android.Widget.AdapterView;
using Android.Locations;

namespace Garrino.Mobile.Droid
{
    public class ProfileFragment : AndroidX.Fragment.App.Fragment
    {
        #region Members
        /// <summary>
        /// Address picker; its dropdown holds address nicknames in the order returned by
        /// AddressController.GetAllLocalData, and its item positions index that same list.
        /// </summary>
        AutoCompleteTextView defaultAddressAutoComplete;
        /// <summary>
        /// Store picker; item positions index the branches field, so that list must stay the one
        /// used to build the adapter in SetBranches.
        /// </summary>
        AutoCompleteTextView defaultStoreAutoComplete;
        Button registryKeyAddButton;
        Button addressAddButton;
        ImageView profileImageView;
        LinearLayout direccionLinearLayout;
        LinearLayout rfcLinearLayout;
        /// <summary>
        /// Full-screen progress overlay shared by the remote refresh, store change, photo, sign-out
        /// and delete flows; each flow shows it and hides it in its own callback.
        /// </summary>
        LinearLayout progressBarLinearLayout;

        /// <summary>
        /// RFC picker; a Spinner despite the name, so it raises ItemSelected, which SetView adapts
        /// to the same handler shape as the autocomplete fields.
        /// </summary>
        Spinner defaultRegistryKeyAutoComplete;

        TextView totalFavoritesTextView;
        TextView addressTextView;
        TextView cartTextView;
        TextView notificacionBadgeTextView;
        TextView creditBalanceTextView;
        TextView nextLevelTextView;

        /// <summary>
        /// Session loaded in SetView and saved back through SaveLocal after each default change;
        /// AddImageFromPath replaces it with a freshly loaded copy.
        /// </summary>
        UserSessionController userSession;

        /// <summary>
        /// Branches loaded by SetBranches in the same order as the store dropdown, so a dropdown
        /// position can index it directly.
        /// </summary>
        List<BranchController> branches;

        /// <summary>
        /// Offline warning text, read from parameters in SetView before ObtenerDatosRemotos can
        /// need it.
        /// </summary>
        string mensajeSinConexion;

        /// <summary>
        /// Count of finished remote requests since ObtenerDatosRemotos last reset it; DatoCargado
        /// reads it to decide when to hide the overlay.
        /// </summary>
        int datosCargados = 0;

        /// <summary>
        /// Last cart read by SetCarrito; the store handler checks its product count to decide
        /// whether to ask before changing store.
        /// </summary>
        CartController cart;

        /// <summary>
        /// Kept in a field because a lambda can only be unsubscribed through the same delegate
        /// instance; OnDestroyView removes it.
        /// </summary>
        EventHandler actualizarNotificaciones;

        #endregion

        #region Override Methods

        public override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // All view setup, handler wiring and first data load happen in SetView, so each
            // recreation of the view repeats them.
            return SetView(inflater, container);
        }

        public override void OnDestroyView()
        {
            // Without this, the static notification event would keep calling into a destroyed view
            // and hold this fragment alive.
            NotificationController.ActualizarNumeroNotificaciones -= actualizarNotificaciones;
            base.OnDestroyView();
        }

        public override void OnStart()
        {
            base.OnStart();
            // OnStart runs after OnCreateView, so cartTextView already exists; refreshing here
            // updates the cart count when coming back from the cart screen.
            SetCarrito();
        }

        public override void OnResume()
        {
            base.OnResume();

            AppAnalytics.Instance.LogEvent("screen_view", new Dictionary<object, object> {
                    { "screen_class", "Profile" },
                    { "screen_name",  "Profile" }
                });

            // The null check guards against resuming before SetView has run; the count is reread
            // on each resume so changes made in the favorites list show up.
            if (totalFavoritesTextView!=null)
            {
                var total = ProductController.GetTotalLocalDataInWishlist();
                // The count is passed twice: once to choose the plural form and once as the format
                // argument; with total 1 the singular form is used.
                totalFavoritesTextView.Text = Resources.GetQuantityString(Resource.Plurals.numberOfProducts, total, total);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Stays true unless some permission was denied; an empty grantResults array leaves it
            // true.
            var permisos = true;

            foreach (var result in grantResults)
            {
                // The first denial shows one alert and stops the loop, so several denials still
                // give a single message.
                if (result == Android.Content.PM.Permission.Denied)
                {
                    permisos = false;

                    AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Error, ParametroController.GetParametroValor("PermisoDenegado"), "OK", null);

                    break;
                }
            }

            if (permisos)
            {
                // Request codes match the ones used by TomarFotografia (0) and ElegirFotografia
                // (1), so granting retries the action that asked; both then recheck permissions
                // themselves.
                switch (requestCode)
                {
                    case 0:
                        TomarFotografia();
                        break;
                    case 1:
                        ElegirFotografia();
                        break;
                    default:
                        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                        break;
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
        #endregion

        #region Events

        private void AddressAddButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "AddressEditButton" }
                });
            if (CrossConnectivity.Current.IsConnected)
            {
                // A null address opens the dialog in add mode; the callback reloads the address
                // list from local data after the dialog finishes.
                new AddressEditDialog(Context, null, (string address) =>
                {
                    SetAddresses();
                });
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
            }
        }

        private void AddressEditButton_Click(object sender, EventArgs e)
        {

            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "AddressEditButton" }
                });
            // Editing needs a selected default address; without one the user is warned and no
            // dialog opens, even when online.
            if (userSession?.DefaultAddress == null)
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, "No se ha seleccionado ninguna dirección para editar", "OK", null);
                return;
            }
            if (CrossConnectivity.Current.IsConnected)
            {
                // Passes the current default address so the dialog edits it; on completion
                // SetAddresses rebuilds the picker and address label.
                new AddressEditDialog(Context, userSession.DefaultAddress, (string address) =>
                {
                    SetAddresses();
                });
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
            }
        }

        private void AbrirSaldoFavor()
        {
            // Opens the credit balance detail screen; it is reached from the credit balance row
            // via SaldoFavorLinearLaoyout_Click.
            var intent = new Android.Content.Intent(Context, typeof(SaldoFavorDetalleActivity));
            StartActivity(intent);
        }

        private void RegisterFuncionality(int funcionalityId)
        {
            // Reports the use of a feature to the server; the result is only written to the
            // console and never shown to the user or acted on.
            FuncionalityRegistryController.GetFuncionalityRegistry(funcionalityId, (RequestStatusEnum requestStatus, string message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    System.Console.WriteLine("Register FuncionalityId: {0}. Success message: {1} ", funcionalityId, message);
                }
                else
                {
                    System.Console.Error.WriteLine("Register Funcionality: {0}.Fail message: {1} ", funcionalityId, message);
                }
            });
        }

        private void CartButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "CartButton" }
                });
            OpenCart();
        }

        private void DefaultAddressAutoComplete_ItemClick(object sender, ItemClickEventArgs e)
        {

            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "DefaultAddressAutoComplete" }
                });

            // The list is reread from local storage and indexed by dropdown position, which holds
            // only while the stored order matches the adapter built in SetAddresses.
            var addresses = AddressController.GetAllLocalData();
            var address = addresses[e.Position];

            // Both the object and its id are stored so the session is consistent when saved; the
            // label then shows the full address of the new choice.
            userSession.DefaultAddress = address;
            userSession.DefaultAddressId = address.AddressId;
            userSession.SaveLocal();
            addressTextView.Text = userSession?.DefaultAddress?.FullAddress;
        }

        private void DefaultRegistryKeyAutoComplete_ItemClick(object sender, ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "DefaultRegistryKeyAutoComplete" }
                });

            // Same position-to-list rule as the address picker: the spinner adapter was built from
            // this same local list in SetRegistryKeys.
            var registryKeys = RegistryKeyController.GetAllLocalData();
            var registryKey = registryKeys[e.Position];

            userSession.DefaultRegistryKey = registryKey;
            userSession.SaveLocal();
        }

        private void DefaultStoreAutoComplete_ItemClick(object sender, ItemClickEventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "DefaultStoreAutoComplete" }
                });
            // Choosing the branch already in use does nothing; a null current branch compares as
            // different, so any choice goes on.
            if (branches[e.Position].Id != userSession.CurrentBranch?.Id)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // A non-empty cart needs confirmation because changing store may clear it;
                    // with no local cart, or zero products, the store changes at once.
                    if (cart?.TotalProducts > 0)
                    {
                        var mensaje = ParametroController.GetParametroValor("MensajeVaciarCarrito");
                        var config = new DialogoConfirmarConfiguracion
                        {
                            Titulo = string.Empty,
                            Mensaje = mensaje,
                            TextoAceptar = "Aceptar",
                            TextoCancelar = "Cancelar",

                        };
                        new ConfirmacionDialog(this.Activity, config, async (RespuestaDialogoConfirmacionEnum respuesta) =>
                        {
                            if (respuesta == RespuestaDialogoConfirmacionEnum.Aceptar)
                            {
                                // Accept runs the server-side change; Cancel puts the current
                                // branch name back into the field, since the dropdown already
                                // shows the rejected choice.
                                CambiarTienda(e.Position);
                            }
                            else if (respuesta == RespuestaDialogoConfirmacionEnum.Cancelar)
                            {
                                defaultStoreAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);

                            }
                        });

                    }
                    else
                    {
                        CambiarTienda(e.Position);
                    }
                }
                else
                {
                    // Offline: the field is reset to the current branch before warning, so the
                    // screen never shows a store that was not applied.
                    defaultStoreAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
                }
            }
        }

        /// <summary>
        /// Changes the store on the server first. The profile session is only updated if that call
        /// succeeds.
        /// </summary>
        private void CambiarTienda(int indice)
        {
            // The overlay stays up until the server callback below hides it, whatever the outcome.
            progressBarLinearLayout.Visibility = ViewStates.Visible;

            var sucursalseleccionada = branches[indice];

            // The server call comes first; CambiarTiendaPerfil only runs on success, so a failed
            // change leaves the saved session on the old branch.
            CartController.CambiarTienda(sucursalseleccionada, (RequestStatusEnum estatus, string mensaje) =>
            {
                if (estatus == RequestStatusEnum.Success)
                {
                    CambiarTiendaPerfil(indice);
                }
                else
                {
                    // On failure the field goes back to the current branch name and the server
                    // message is shown with its own status.
                    defaultStoreAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
                    AppAlertDialog.ShowSimpleAlert(Context, estatus, mensaje, "OK", null);
                }

                // The cart count is refreshed in both outcomes, since the server call may have
                // changed the cart.
                SetCarrito();

                progressBarLinearLayout.Visibility = ViewStates.Gone;
            });
        }

        private void NotificationsButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "NotificationsButton" }
                });
            // The feature use is reported before the notification list opens; RegisterFuncionality
            // does not wait for the server.
            RegisterFuncionality((int)TipoFuncionalidadEnum.NotificationHistory);
            OpenNotifications();
        }

        private void ObtenerDatosRemotos()
        {
            // Online, the overlay shows, the loaded-request counter starts again from zero and the
            // credit balance request begins; offline, only a warning is shown.
            if (CrossConnectivity.Current.IsConnected)
            {
                progressBarLinearLayout.Visibility = ViewStates.Visible;

                datosCargados = 0;

                GetSaldoFavorRemote();
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(this.Activity, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
            }

        }

        private void RegistryKeyAddButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "RegistryKeyAddButton" }
                });
            if (CrossConnectivity.Current.IsConnected)
            {
                // Null opens the RFC dialog in add mode; SetRegistryKeys then rebuilds the picker
                // and visibility from local data.
                new RegistryKeyEditDialog(Context, null, () =>
                {
                    SetRegistryKeys();
                });
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
            }
        }

        private void RegistryKeyEditButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "RegistryKeyEditButton" }
                });
            // Editing needs a default RFC; without one the user is warned and no dialog opens.
            if (userSession?.DefaultRegistryKey == null)
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, "No se ha seleccionado ningún RFC para editar", "OK", null);
                return;
            }
            if (CrossConnectivity.Current.IsConnected)
            {
                new RegistryKeyEditDialog(Context, userSession.DefaultRegistryKey, () =>
                {
                    SetRegistryKeys();
                });
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
            }

        }

        private void SeeFavoritesButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "SeeFavoritesButton" }
                });
            OpenFavorites();
        }

        private void DeleteAccountButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "DeleteAccountButton" }
                });
            // Acts only when hosted by NavigationActivity, the activity that performs the local
            // sign-out later; in any other host the tap does nothing.
            if (this.Activity is NavigationActivity mainActivity)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    DeleteAccount();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
                }
            }
        }

        private void SignOutButton_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "SignOutButton" }
                });
            // Same host and connectivity checks as deleting the account, followed by a
            // confirmation dialog in SignOut.
            if (this.Activity is NavigationActivity mainActivity)
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    SignOut();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, mensajeSinConexion, "OK", null);
                }
            }
        }

        #endregion

        #region Methods

        private void DeleteAccount()
        {

            // The parameter text holds the two-character sequence backslash n; it is turned into
            // real line breaks before display, so "A\nB" shows on two lines.
            var mensaje = ParametroController.GetParametroValor("EliminarCuenta").Replace("\\n", "\n");

            var config = new DialogoConfirmarConfiguracion
            {
                Titulo = string.Empty,
                Mensaje = mensaje,
                TextoAceptar = "Sí",
                TextoCancelar = "No",

            };
            new ConfirmacionDialog(Context, config, async (RespuestaDialogoConfirmacionEnum respuesta) =>
            {
                if (respuesta == RespuestaDialogoConfirmacionEnum.Aceptar)
                {

                    progressBarLinearLayout.Visibility = ViewStates.Visible;
                    // Credentials, membership number and push token are taken from local storage
                    // when the user confirms, not when the screen was built.
                    var user = UserSessionController.GetLocalData();

                    var token = AppFirebaseMessagingService.GetToken(Context);

                    // The server deletion must succeed before anything local changes; on failure
                    // the message is shown and the user stays signed in.
                    SessionController.DeleteAccountRemote(user.Usuario, user.Password, SistemaOperativoEnum.Android, token, user.MembershipNumber, async (RequestStatusEnum requestStatus, string message) =>
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            // Local sign-out happens only after the server confirms. The
                            // LogoutBrareria result is not used.
                            if (this.Activity is NavigationActivity mainActivity)
                            {
                                mainActivity.SignOut();
                                UserSessionController.LogoutBrareria(user.A, (RequestStatusEnum logoutStatus, string logoutMessage) =>
                                {
                                });
                            }
                        }
                        else
                        {
                            AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                        }

                        // Runs after both outcomes; the overlay is hidden as Invisible here rather
                        // than Gone.
                        progressBarLinearLayout.Visibility = ViewStates.Invisible;

                    });

                }
            });

        }

        private void SignOut()
        {

            // Sign-out follows the same confirm, server call, then local sign-out order as
            // DeleteAccount, but sends only the user name.
            var mensaje = ParametroController.GetParametroValor("CerrarSesion");

            var config = new DialogoConfirmarConfiguracion
            {
                Titulo = string.Empty,
                Mensaje = mensaje,
                TextoAceptar = "Sí",
                TextoCancelar = "No",

            };
            new ConfirmacionDialog(Context, config, async (RespuestaDialogoConfirmacionEnum respuesta) =>
            {
                if (respuesta == RespuestaDialogoConfirmacionEnum.Aceptar)
                {

                    progressBarLinearLayout.Visibility = ViewStates.Visible;
                    var user = UserSessionController.GetLocalData();

                    // Local sign-out through the host activity happens only after the server
                    // reports success; otherwise the server message is shown.
                    SessionController.SignOutRemote(user.Usuario, async (RequestStatusEnum requestStatus, string message) =>
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            if (this.Activity is NavigationActivity mainActivity)
                            {
                                mainActivity.SignOut();
                                UserSessionController.LogoutBrareria(user.A, (RequestStatusEnum logoutStatus, string logoutMessage) =>
                                {
                                });
                            }
                        }
                        else
                        {
                            AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                        }

                        progressBarLinearLayout.Visibility = ViewStates.Invisible;

                    });

                }
            });

        }


        private void GetSaldoFavorRemote()
        {
            // After the request ends, the balance is shown in the current culture's currency
            // format on success, or an alert on failure; either way the request counts as
            // finished.
            SaldoFavorController.GetRemoteDataForUser((RequestStatusEnum requestStatus, string message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    creditBalanceTextView.Text = SaldoFavorController.SaldoTotal.ToString("C");
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                }
                // The counter grows on failure too, so a failed request still lets DatoCargado
                // hide the overlay.
                datosCargados++;
                DatoCargado();
            });
        }

        private void GetVentasSocio()
        {
            // Same pattern as the balance request: on success the next-level text is replaced by
            // NivelController's value, then the request is counted.
            SaldoFavorController.GetVentasSocio((RequestStatusEnum requestStatus, string message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    nextLevelTextView.Text = NivelController.GetFaltanteSiguienteNivel();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                }
                datosCargados++;
                DatoCargado();
            });
        }

        private void GetRemoteAddresses()
        {
            //Obtiene las direcciones del socio y las guarda en BD
            AddressController.GetRemoteDataForUser(userSession?.ProfileId ?? 0, (RequestStatusEnum requestStatus, string message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    SetAddresses();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                }
                datosCargados++;
                DatoCargado();
            });
        }

        private void GetRemoteRegistryKeys()
        {
            //Obtiene los RFC del socio y los guarda en BD
            RegistryKeyController.GetRemoteDataForUser(userSession?.ProfileId ?? 0, (RequestStatusEnum requestStatus, string message) =>
            {
                if (requestStatus == RequestStatusEnum.Success)
                {
                    SetRegistryKeys();
                }
                else
                {
                    AppAlertDialog.ShowSimpleAlert(Context, requestStatus, message, "OK", null);
                }
                datosCargados++;
                DatoCargado();
            });
        }

        private void DatoCargado()
        {
            // The overlay hides only when the counter is exactly 1: after a reset to 0, the first
            // request to finish hides it, and later ones (2, 3) leave it unchanged.
            if (datosCargados == 1)
            {
                progressBarLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        private void OpenCart()
        {
            var intent = new Android.Content.Intent(Context, typeof(CartListActivity));
            StartActivity(intent);
        }

        private void OpenFavorites()
        {
            var intent = new Android.Content.Intent(Context, typeof(ProductListActivity));
            // The extra tells the product list to show favorites instead of a normal product
            // listing.
            intent.PutExtra(ProductListActivity.ShowFavoritesExtra, true);
            StartActivity(intent);
        }

        private void OpenNotifications()
        {
            var intent = new Android.Content.Intent(Context, typeof(NotificationListActivity));
            StartActivity(intent);
        }

        private void ProfileImageView_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "ProfileImageView" }
                });
            SeleccionarOpcionCargarFoto();
        }

        private void SeleccionarOpcionCargarFoto()
        {
            var mensaje = ParametroController.GetParametroValor("MensajeFotoPerfil");

            // Options carry values 1 and 2, which the callback below maps to taking and choosing a
            // photo.
            var config = new ActionSheetConfiguracion
            {
                VerCancelar = true,
                VerTitulo = true,
                Titulo = mensaje,
                Opciones = new List<ActionSheetOpciones>()
                {
                    new ActionSheetOpciones{ Valor = 1, Nombre = "Tomar Fotografía" },
                    new ActionSheetOpciones{ Valor = 2, Nombre = "Elegir Fotografía" }
                }
            };

            new ActionSheetDialog(Context, config, (int key) =>
            {
                // Any other key, such as one from cancel, matches no case and does nothing.
                switch (key)
                {

                    case 2:
                        ElegirFotografia();
                        break;
                    case 1:
                        TomarFotografia();
                        break;
                }
            });
        }

        private async void TomarFotografia()
        {
            var camera = Manifest.Permission.Camera;
            var storageWrite = Manifest.Permission.WriteExternalStorage;

            // Both camera and storage write permissions must be granted; if either is missing both
            // are requested with code 0, and OnRequestPermissionsResult calls this method again
            // once granted.
            if (ContextCompat.CheckSelfPermission(this.Activity, camera) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this.Activity, storageWrite) == Android.Content.PM.Permission.Granted)
            {
                progressBarLinearLayout.Visibility = ViewStates.Visible;

                var media = CrossMedia.Current;

                // The photo is stored under the "Perfil" directory with a fixed file name, so each
                // new photo is saved under the same name.
                var options = new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    Directory = "Perfil",
                    Name = "foto_perfil.jpg"
                };

                // A cancelled capture returns null; then the overlay is hidden and the current
                // picture stays as it is.
                var photo = await media.TakePhotoAsync(options);

                if (photo != null)
                {
                    AddImageFromPath(photo.Path);
                }
                else
                {
                    progressBarLinearLayout.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                this.RequestPermissions(new String[] { camera, storageWrite }, 0);
            }
        }

        private async void ElegirFotografia()
        {
            var camera = Manifest.Permission.Camera;
            var storageWrite = Manifest.Permission.WriteExternalStorage;

            // Only storage write is checked here, but both permissions are requested with code 1
            // so that a grant comes back into this method.
            if (ContextCompat.CheckSelfPermission(this.Activity, storageWrite) == Android.Content.PM.Permission.Granted)
            {
                progressBarLinearLayout.Visibility = ViewStates.Visible;

                // Picking from the gallery returns null when cancelled, which just hides the
                // overlay.
                var photo = await CrossMedia.Current.PickPhotoAsync();

                if (photo != null)
                {
                    AddImageFromPath(photo.Path);
                }
                else
                {
                    progressBarLinearLayout.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                this.RequestPermissions(new String[] { camera, storageWrite }, 1);
            }
        }

        private void AddImageFromPath(string path)
        {
            // Decoding the file checks that it is a readable image; a null bitmap means an
            // unsupported file and leads to the warning below instead of saving it.
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(path);

            if (bitmap != null)
            {
                // The image is downsampled to 120 pixels wide before display; load errors are only
                // written to the console.
                ImageService.Instance.LoadFile(path).DownSample(width: 120).Error(System.Console.WriteLine).Into(profileImageView);

                // The session is reloaded before the picture path is set, so the save writes onto
                // the latest stored session and the field now holds that copy.
                userSession = UserSessionController.GetLocalData();
                userSession.Picture = path;
                userSession.SaveLocal();
                progressBarLinearLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                AppAlertDialog.ShowSimpleAlert(Context, RequestStatusEnum.Warning, ParametroController.GetParametroValor("FotoNoPermitida"), "OK", null);
                progressBarLinearLayout.Visibility = ViewStates.Gone;

            }
        }

        private void SetAddresses()
        {
            var addresses = AddressController.GetAllLocalData();

            // With no default address yet and at least one stored, the first address becomes the
            // default and is saved.
            if (userSession != null && userSession.DefaultAddress == null && addresses?.Count > 0)
            {
                userSession.DefaultAddress = addresses[0];
                userSession.SaveLocal();
            }

            // The address section is hidden when there are no stored addresses and shown
            // otherwise.
            if (addresses != null && addresses.Count > 0)
            {
                direccionLinearLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                direccionLinearLayout.Visibility = ViewStates.Gone;
            }

            // The dropdown holds nicknames in stored order, which the item click handler relies on
            // when it indexes the same list by position.
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.simple_dropdown_item_1line, addresses.ConvertAll((item) => { return item.AddressNickName; }));
            defaultAddressAutoComplete.Adapter = adapter;
            // SetText with filtering off shows the default's nickname without opening or filtering
            // the dropdown; a null default leaves it empty.
            defaultAddressAutoComplete.SetText(userSession?.DefaultAddress?.AddressNickName, false);
            addressTextView.Text = userSession?.DefaultAddress?.FullAddress;

        }

        private void SetBranches()
        {
            branches = BranchController.GetAllLocalData();

            // Branch names are listed in the order of the branches field, which the item handler
            // and CambiarTienda index by position.
            ArrayAdapter<string> branchesAdapter = new ArrayAdapter<string>(this.Context, Resource.Layout.simple_dropdown_item_1line, branches.ConvertAll((item) => { return item.Nombre; }));
            defaultStoreAutoComplete.Adapter = branchesAdapter;
            // The field shows the default branch, while the change handler compares against the
            // current branch; CambiarTiendaPerfil keeps the two equal.
            defaultStoreAutoComplete.SetText(userSession?.DefaultBranch?.Nombre, false);
        }

        private void SetRegistryKeys()
        {
            var rfcs = RegistryKeyController.GetAllLocalData();
            // With no default RFC yet and at least one stored, the first one becomes the default
            // and is saved.
            if (userSession != null && userSession.DefaultRegistryKey == null && rfcs?.Count > 0)
            {
                userSession.DefaultRegistryKey = rfcs[0];
                userSession.SaveLocal();
            }

            // When RFCs exist, the section shows and the add button is hidden but keeps its space;
            // with none, only the add button shows.
            if (rfcs != null && rfcs.Count > 0)
            {
                rfcLinearLayout.Visibility = ViewStates.Visible;
                registryKeyAddButton.Visibility = ViewStates.Invisible;
            }
            else
            {
                rfcLinearLayout.Visibility = ViewStates.Gone;
                registryKeyAddButton.Visibility = ViewStates.Visible;
            }

            // Each spinner row shows the nickname in one text view and the RFC code in another,
            // both read from the row's item.
            var RfcAdapter = new SimpleArrayAdapter<RegistryKeyController>(Context, Resource.Layout.item_spinner_view_rfc, rfcs)
            {
                OnItem = (item, viewItem, position) =>
                {
                    var alias = viewItem.FindViewById<TextView>(Resource.Id.spinner_item_description_text_view);
                    alias.Text = item.AddressNickName;

                    var rfc = viewItem.FindViewById<TextView>(Resource.Id.spinner_item_product_upc_text_view);
                    rfc.Text = item.RfcCode;

                },

            };
            defaultRegistryKeyAutoComplete.Adapter = RfcAdapter;
            // The selection is found by matching each RFC code to the session's
            // DefaultRegistryKeyId; FindIndex gives -1 when nothing matches.
            defaultRegistryKeyAutoComplete.SetSelection(rfcs.FindIndex(r => r.RfcCode == userSession?.DefaultRegistryKeyId));

        }

        private void SetCarrito()
        {
            // Reads the cart stored locally; with no cart the badge keeps whatever it showed
            // before.
            cart = CartController.GetLocalData();
            if (cart != null)
            {
                var cantidadProductos = cart.TotalProducts;
                cartTextView.Text = cantidadProductos.ToString();
                // The badge is hidden for zero or fewer products; with 3 products it shows "3".
                cartTextView.SetGone(cantidadProductos <= 0);
            }
        }

        private void CambiarTiendaPerfil(int indice)
        {
            // Current and default branch are both set to the chosen branch, with ids taken from
            // it, so the field and later comparisons agree after saving.
            userSession.CurrentBranch = branches[indice];
            userSession.CurrentBranchId = userSession.CurrentBranch.Id;
            userSession.DefaultBranch = branches[indice];
            userSession.DefaultBranchId = userSession.CurrentBranch.Id;
            defaultStoreAutoComplete.SetText(userSession.CurrentBranch.Nombre, false);
            userSession.SaveLocal();
        }

        private void SetNotificacionesBadge()
        {

            // The event that calls this may fire off the UI thread, so both updates are posted
            // through RunOnUiThread.
            if (NotificationController.NotificacionesNoLeidas > 0)
            {
                // The count is read on the calling thread and read again inside the posted action;
                // nothing happens if the fragment has no activity.
                this.Activity?.RunOnUiThread(() =>
                {
                    notificacionBadgeTextView.Visibility = ViewStates.Visible;
                    notificacionBadgeTextView.Text = NotificationController.NotificacionesNoLeidas.ToString();
                });
            }
            else
            {
                this.Activity?.RunOnUiThread(() => notificacionBadgeTextView.Visibility = ViewStates.Gone);
            }

        }
        #endregion

        #region View
        private View SetView(LayoutInflater inflater, ViewGroup container)
        {

            // The session is loaded before anything else, since later steps and every handler read
            // this field.
            userSession = UserSessionController.GetLocalData();

            var view = inflater.Inflate(Resource.Layout.fragment_profile, container, false);

            #region Buttons

            var addressEditButton = view.FindViewById(Resource.Id.address_edit_button);
            var cartLinearLayout = view.FindViewById(Resource.Id.carrito_compras_linear_layout);
            var notificacionButton = view.FindViewById(Resource.Id.notificacion_button);
            var registryKeyEditButton = view.FindViewById(Resource.Id.registry_key_edit_button);
            var seeFavoritesButton = view.FindViewById(Resource.Id.ver_favorito_button);
            var deleteAccountButton = view.FindViewById(Resource.Id.boton_eliminar_cuenta);
            var signOutButton = view.FindViewById(Resource.Id.cerrar_sesion_button);

            #endregion

            defaultAddressAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.default_address_auto_complelte);
            defaultStoreAutoComplete = view.FindViewById<AutoCompleteTextView>(Resource.Id.default_store_auto_complete);
            var appVersionTextView = view.FindViewById<TextView>(Resource.Id.app_version_text_view);
            profileImageView = view.FindViewById<ImageView>(Resource.Id.profile_image_view);
            var membershipLevelImageView = view.FindViewById<ImageView>(Resource.Id.membership_level_image_view);
            progressBarLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.progress_bar_linear_layout);
            defaultRegistryKeyAutoComplete = view.FindViewById<Spinner>(Resource.Id.rfc_spinner);

            addressTextView = view.FindViewById<TextView>(Resource.Id.address_text_view);
            cartTextView = view.FindViewById<TextView>(Resource.Id.carrito_compras_cantidad_text_view);
            creditBalanceTextView = view.FindViewById<TextView>(Resource.Id.saldo_favor_cantidad_text_view);
            var nameValueTextView = view.FindViewById<TextView>(Resource.Id.nombre_valor_text_view);
            var levelPercentageTextView = view.FindViewById<TextView>(Resource.Id.levelPercentageTextView);
            nextLevelTextView = view.FindViewById<TextView>(Resource.Id.nextLevelTextView);
            totalFavoritesTextView = view.FindViewById<TextView>(Resource.Id.productos_favoritos_text_view);
            var numeroSocioValueTextView = view.FindViewById<TextView>(Resource.Id.noSocioValueTextView);
            var saldoFavorLinearLaoyout = view.FindViewById<LinearLayout>(Resource.Id.saldo_favor_linear_layout);

            registryKeyAddButton = view.FindViewById<Button>(Resource.Id.registry_key_add_button);
            addressAddButton = view.FindViewById<Button>(Resource.Id.address_add_button);

            rfcLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.rfc_linear_layout);
            direccionLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.address_linear_layout);


            notificacionBadgeTextView = view.FindViewById<TextView>(Resource.Id.notificacion_badge_text_view);

            // The overlay starts hidden; ObtenerDatosRemotos shows it again only when online.
            progressBarLinearLayout.Visibility = ViewStates.Gone;

            var totalFavorites = ProductController.GetTotalLocalDataInWishlist();

            // A second local read feeds the labels; every access is null-conditional, so a missing
            // user leaves name and number empty.
            var user = UserSessionController.GetLocalData();
            nameValueTextView.Text = user?.FullName;
            numeroSocioValueTextView.Text = user?.MembershipNumber;

            // A missing user or level gives "0%"; a level at 35 gives "35%".
            levelPercentageTextView.Text = $"{user?.NivelActual?.Porcentaje ?? 0}%";
            // A next level with Maximo 0 shows "-"; otherwise its percentage, with a missing user
            // showing "0%" because a null Maximo is not equal to 0.
            nextLevelTextView.Text = user?.NivelSiguiente?.Maximo == 0 ? "-" : $"{user?.NivelSiguiente?.Porcentaje ?? 0}%";
            // Formatted as currency for the current culture; a null balance gives an empty label.
            creditBalanceTextView.Text = $"{user?.CreditBalance:C}";

            totalFavoritesTextView.Text = Resources.GetQuantityString(Resource.Plurals.numberOfProducts, totalFavorites, totalFavorites);

            // A null level becomes an empty string, which matches no level below and so gives
            // image resource 0.
            userSession.MembershipLevel ??= string.Empty;

            // Levels are compared by lowercased enum name: Diamond gives the diamond image, Gold
            // gold, Platinum platinum, and Default, Family and Silver all give silver; anything
            // else gives 0.
            membershipLevelImageView.SetImageResource(user?.MembershipLevel?.ToLower() == MembershipLevelEnum.Diamond.ToString("G").ToLower() ? Resource.Drawable.diamante : userSession?.MembershipLevel?.ToLower() == MembershipLevelEnum.Default.ToString("G").ToLower() ? Resource.Drawable.plata : userSession?.MembershipLevel?.ToLower() == MembershipLevelEnum.Family.ToString("G").ToLower() ? Resource.Drawable.plata : userSession?.MembershipLevel?.ToLower() == MembershipLevelEnum.Gold.ToString("G").ToLower() ? Resource.Drawable.oro : userSession?.MembershipLevel?.ToLower() == MembershipLevelEnum.Platinum.ToString("G").ToLower() ? Resource.Drawable.platino : userSession?.MembershipLevel?.ToLower() == MembershipLevelEnum.Silver.ToString("G").ToLower() ? Resource.Drawable.plata : 0);
            
            ImageService.Instance.LoadFile(user?.Picture).DownSample(width: 120).Error(System.Console.WriteLine).Into(profileImageView);


            // Must be set before ObtenerDatosRemotos below, whose offline path shows this text.
            mensajeSinConexion = ParametroController.GetParametroValor("SinConexion");

            var packageInfo = this.Activity.PackageManager.GetPackageInfo(this.Activity.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);
            appVersionTextView.Text = packageInfo.GetFullVersion();

            // With no input type the fields can't be typed into, so values are only picked from
            // their dropdowns.
            defaultAddressAutoComplete.InputType = Android.Text.InputTypes.Null;
            defaultStoreAutoComplete.InputType = Android.Text.InputTypes.Null;

            addressAddButton.Click += AddressAddButton_Click;
            addressEditButton.Click += AddressEditButton_Click;
            cartLinearLayout.Click += CartButton_Click;
            defaultAddressAutoComplete.ItemClick += DefaultAddressAutoComplete_ItemClick;
            defaultStoreAutoComplete.ItemClick += DefaultStoreAutoComplete_ItemClick;
            // The spinner raises ItemSelected instead of ItemClick, so its arguments are rebuilt
            // as ItemClickEventArgs to reuse the same handler.
            defaultRegistryKeyAutoComplete.ItemSelected += (s, e) => DefaultRegistryKeyAutoComplete_ItemClick(s, new ItemClickEventArgs(e.Parent, e.View, e.Position, e.Id));
            notificacionButton.Click += NotificationsButton_Click;
            registryKeyAddButton.Click += RegistryKeyAddButton_Click;
            registryKeyEditButton.Click += RegistryKeyEditButton_Click;
            seeFavoritesButton.Click += SeeFavoritesButton_Click;
            deleteAccountButton.Click += DeleteAccountButton_Click;
            signOutButton.Click += SignOutButton_Click;
            saldoFavorLinearLaoyout.Click += SaldoFavorLinearLaoyout_Click;

            profileImageView.Click += ProfileImageView_Click;

            // Keeps the badge up to date while the notification count changes from elsewhere; removed
            // in OnDestroyView.
            NotificationController.ActualizarNumeroNotificaciones += actualizarNotificaciones = (object sender, EventArgs e) =>
            {
                SetNotificacionesBadge();
            };

            
            // Sets the badge once now; later changes arrive through the event subscribed above.
            SetNotificacionesBadge();

            // The remote refresh is started before the pickers are filled from local data, and its
            // callback finishes later on.
            ObtenerDatosRemotos();
            SetAddresses();
            SetBranches();
            SetRegistryKeys();

            return view;
        }
        #endregion


        private void SaldoFavorLinearLaoyout_Click(object sender, EventArgs e)
        {
            AppAnalytics.Instance.LogEvent("button_pressed", new Dictionary<object, object> {
                    { "sender", "SaldoFavorButton" }
                });
            // Reports feature id 1 before opening the credit balance detail screen.
            RegisterFuncionality(1);
            AbrirSaldoFavor();
        }
    }

}
