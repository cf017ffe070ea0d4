/*
 * Keeps the signed-in user's session as a SQLite row and performs the account requests behind it.
 * Related records (address, branches, registry key, levels) are loaded lazily from local tables by
 * their stored ids. They are cached in fields behind [Ignore] properties, so they are not columns,
 * and most of their setters write through to the database immediately. The remote methods post
 * JSON to endpoints held by Remote.Instance and share one response pattern: a non-empty body is
 * parsed, and if parsing fails the status becomes Error. In that case the message comes from the
 * body read as a JSON string, or else from the parse exception. Sign-in goes through
 * SignInWithCredentials, which validates input, answers demo accounts locally and otherwise
 * delegates to SignInWithData.
 */
using Android.Runtime;
using Garrino.Mobile.Data;
using Garrino.Mobile.Entidades;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Garrino.Mobile.Controllers
{
    public class UserSessionController : UserSession
    {
        #region Propiedades
        /// <summary>
        /// Stored as a column; in the shown code it is set to true only on the demo user built in
        /// SignInWithCredentials.
        /// </summary>
        public bool IsLocalTester { get; set; }

        AddressController defaultAddress;
        [Ignore]
        public AddressController DefaultAddress
        {
            // Loaded on first read and then cached; a later change to DefaultAddressId does not
            // refresh the cached address unless the setter is used.
            get => defaultAddress ?? (defaultAddress = AddressController.GetLocalDataForId(DefaultAddressId));
            // Unlike the branch and registry-key setters, this one does not call SaveLocal, so the
            // new id persists only when the record is saved later.
            set { defaultAddress = value; DefaultAddressId = value?.AddressId; }
        }

        /// <summary>
        /// Stored column; CurrentBranch reads it, and a null id is looked up as 0.
        /// </summary>
        public long? CurrentBranchId { get; set; }
        BranchController currentBranch;
        [Ignore]
        public BranchController CurrentBranch
        {
            get => currentBranch ?? (currentBranch = BranchController.GetLocalDataForId(CurrentBranchId ?? 0));
            // Setting the branch also sets the id (null clears it) and saves the whole record at
            // once.
            set { currentBranch = value; CurrentBranchId = value?.Id; SaveLocal(); }
        }

        BranchController defaultBranch;
        [Ignore]
        public BranchController DefaultBranch
        {
            // Uses the same lazy load as CurrentBranch, keyed by DefaultBranchId.
            get => defaultBranch ?? (defaultBranch = BranchController.GetLocalDataForId(DefaultBranchId ?? 0));
            set { defaultBranch = value; DefaultBranchId = value?.Id; SaveLocal(); }
        }

        RegistryKeyController defaultRegistryKey;
        [Ignore]
        public RegistryKeyController DefaultRegistryKey
        {
            get => defaultRegistryKey ?? (defaultRegistryKey = RegistryKeyController.GetLocalDataForId(DefaultRegistryKeyId));
            // The value is dereferenced for RfcCode, so this setter needs a non-null key.
            set { defaultRegistryKey = value; DefaultRegistryKeyId = value.RfcCode; SaveLocal(); }
        }
        #endregion

        NivelController nivelActual;
        [Ignore]
        public NivelController NivelActual
        {
            // Derived from DiscountPercentage on first read and then cached; the setter saves the
            // record, although the level itself is not a stored column.
            get => nivelActual ?? (nivelActual = NivelController.GetNivelPorPorcentaje(DiscountPercentage));
            set { nivelActual = value; SaveLocal(); }
        }

        NivelController nivelSiguiente;
        [Ignore]
        public NivelController NivelSiguiente
        {
            // Cached like NivelActual, so a later change to DiscountPercentage on the same object
            // is not reflected here.
            get => nivelSiguiente ?? (nivelSiguiente = NivelController.GetNivelSiguiente(DiscountPercentage));
            set { nivelSiguiente = value; SaveLocal(); }
        }

        #region Derived properties
        /// <summary>
        /// Joins the non-empty name parts in the order LastName, MiddleName, FirstName; LastName
        /// "X", an empty MiddleName and FirstName "Y" give "X Y", and no parts give an empty
        /// string.
        /// </summary>
        public string FullName
        {
            get
            {
                var fullName = new List<string>();

                if (!string.IsNullOrEmpty(LastName))
                    fullName.Add(LastName);

                if (!string.IsNullOrEmpty(MiddleName))
                    fullName.Add(MiddleName);

                if (!string.IsNullOrEmpty(FirstName))
                    fullName.Add(FirstName);

                return string.Join(" ", fullName);
            }
        }
        #endregion

        /// <summary>
        /// Shape of the sign-out response: Status must be exactly "success" for a success, and
        /// Error supplies the message otherwise.
        /// </summary>
        private class LogOut
        {
            public string Status { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// Shape of the account deletion response; Data is only written to the console.
        /// </summary>
        private class DeleteAccount
        {
            public string Data { get; set; }
        }

        /// <summary>
        /// Reads every stored session row and deletes each one through DeleteLocal, which logs each
        /// deletion.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            List<UserSessionController> items = Local.Instance.Table<UserSessionController>().ToList();
            items.ForEach(item => item.DeleteLocal());
        }

        #region Local Data
        public static UserSessionController GetLocalData()
        {
            // Returns the first stored row, or null when the table is empty.
            return Local.Instance.Table<UserSessionController>().FirstOrDefault();
        }

        public static bool HasLocalData()
        {
            return Local.Instance.Table<UserSessionController>().Count() > 0;
        }

        /// <summary>
        /// Starts five remote refreshes without waiting for them and ignores their results, so the
        /// method returns before any data arrives.
        /// </summary>
        public static void GetDatosUsuario()
        {

            UserSessionController user = GetLocalData();

            BranchController.GetAndSaveTiendasPickUp((RequestStatusEnum requestStatus, string message) =>
            {
            });

            ProductController.GetRemoteWishlist((RequestStatusEnum requestStatus, string message) =>
            {
            });

            // With no stored session, the profile id falls back to 0.
            AddressController.GetRemoteDataForUser(user?.ProfileId ?? 0, (RequestStatusEnum requestStatus, string message) =>
            {
            });

            RegistryKeyController.GetRemoteDataForUser(user?.ProfileId ?? 0, (RequestStatusEnum requestStatus, string message) =>
            {
            });

            NotificationController.GetNotificacionPendientes((RequestStatusEnum requestStatus, string message) =>
            {
            });
        }

        /// <summary>
        /// Posts the login to ApiCerrarSesion; when a body comes back, status and message are taken
        /// from it, otherwise the transport status and error pass through.
        /// </summary>
        public static void SignOutRemote(string user, Callback callback)
        {
            string url = Remote.Instance.ApiCerrarSesion;
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Content-Type", "application/json" }
            };
            Dictionary<string, object> payload = new Dictionary<string, object>()
            {
                { "login", user }
            };
            System.Threading.Tasks.Task task = Remote.Instance.RequestString("POST", url, headers, payload,
            (RequestStatusEnum requestStatus, string response, string error) =>
               {
                   LogOut logOutApi = null;

                   string errorMessage = error;
                   if (!string.IsNullOrEmpty(response))
                   {
                       try
                       {
                           logOutApi = JsonConvert.DeserializeObject<LogOut>(response);
                           // The comparison is exact and case-sensitive; any other Status is
                           // reported as Error with the server's Error text.
                           if (logOutApi.Status == "success")
                           {
                               requestStatus = RequestStatusEnum.Success;
                           }
                           else
                           {
                               errorMessage = logOutApi.Error;
                               requestStatus = RequestStatusEnum.Error;
                           }
                       }
                       catch (System.Exception exception)
                       {
                           // The same fallback is used in every request here: try reading the body
                           // as a JSON string message, and only if that also fails, log the body
                           // and use the first exception's message.
                           requestStatus = RequestStatusEnum.Error;
                           try
                           {
                               errorMessage = JsonConvert.DeserializeObject<string>(response);
                           }
                           catch (System.Exception)
                           {
                               System.Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                               errorMessage = exception.Message;
                           }
                       }
                   }

                   callback?.Invoke(requestStatus, errorMessage); // External Callback
               });
        }

        /// <summary>
        /// Posts the account credentials, platform, FCM token and membership number to
        /// ApiDeleteAccount; a parseable body keeps the transport status, so success depends on the
        /// request status alone.
        /// </summary>
        public static void DeleteAccountRemote(string user, string password, SistemaOperativoEnum platform, string fcmToken, string membershipNumber, Callback callback)
        {
            string url = Remote.Instance.ApiDeleteAccount;
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Content-Type", "application/json" }
            };
            Dictionary<string, object> payload = new Dictionary<string, object>()
            {
                { "Cuenta", user },
                { "Clave", password },
                { "Plataforma", platform },
                { "FCM", fcmToken },
                { "NoMembresia", membershipNumber }
            };
            System.Threading.Tasks.Task task = Remote.Instance.RequestString("POST", url, headers, payload,
            (RequestStatusEnum requestStatus, string response, string error) =>
            {
                DeleteAccount deleteAccountApi = null;

                string errorMessage = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        deleteAccountApi = JsonConvert.DeserializeObject<DeleteAccount>(response);

                        System.Console.WriteLine(deleteAccountApi.Data);
                    }
                    catch (System.Exception exception)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            errorMessage = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (System.Exception)
                        {
                            System.Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                            errorMessage = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, errorMessage); // External Callback
            });
        }

        /// <summary>
        /// Posts usuarioId under the "Token" key to ApiLogout; the body is checked for presence but
        /// never parsed.
        /// </summary>
        public static void LogoutBrareria(string usuarioId, Callback callback)
        {
            string url = Remote.Instance.ApiLogout;
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Content-Type", "application/json" }
            };
            Dictionary<string, object> payload = new Dictionary<string, object>()
            {
                { "Token", usuarioId},
            };
            System.Threading.Tasks.Task task = Remote.Instance.RequestString("POST", url, headers, payload,
            (RequestStatusEnum requestStatus, string response, string error) =>
               {
                   string errorMessage = error;
                   if (!string.IsNullOrEmpty(response))
                   {
                       try
                       {
                           // When a body is present, any non-success status becomes Error; with no
                           // body, the transport status passes through unchanged.
                           if (requestStatus != RequestStatusEnum.Success)
                           {
                               requestStatus = RequestStatusEnum.Error;
                           }

                       }
                       catch (System.Exception exception)
                       {
                           requestStatus = RequestStatusEnum.Error;
                           try
                           {
                               errorMessage = JsonConvert.DeserializeObject<string>(response);
                           }
                           catch (System.Exception)
                           {
                               System.Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                               errorMessage = exception.Message;
                           }
                       }
                   }

                   callback?.Invoke(requestStatus, errorMessage); // External Callback
               });
        }

        #endregion

        #region Local operations
        /// <summary>
        /// Removes this record from the local database; the second log line appears only if the
        /// delete returned without throwing.
        /// </summary>
        public void DeleteLocal()
        {
            System.Console.WriteLine("[UserSessionController] Deleting id{0}…", UserId);
            Local.Instance.Delete(this);
            System.Console.WriteLine("[UserSessionController] Deleted id{0}.", UserId);
        }

        public void SaveLocal()
        {
            System.Console.WriteLine("[UserSessionController] Saving id{0}…", UserId);
            // InsertOrReplace overwrites the row with the same primary key, so repeated saves keep
            // a single copy of this record.
            Local.Instance.InsertOrReplace(this);
            System.Console.WriteLine("[UserSessionController] Saved id{0}.", UserId);
        }
        #endregion

        // Sign up

        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// Registers a new account from this object's Email, Phone and name fields. When the server
        /// accepts it, the method signs in with the same email and password, so the caller's
        /// callback reports the sign-in result rather than the registration.
        /// </summary>
        public void SignUpWithPassword(string password, string token, SistemaOperativoEnum plataforma, Callback callback)
        {
            string url = Remote.Instance.ApiNuevoSocio;
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Content-Type", "application/json" }
            };
            Dictionary<string, object> payload = new Dictionary<string, object>()
            {
                { "Email", Email },
                { "Telefono", Phone },
                { "Clave", password},
                { "ClaveConfirmacion", password},
                { "FCM", token },
                { "Plataforma", plataforma }
            };
            // Name parts are sent only when non-empty; otherwise their keys are left out of the
            // payload.
            if (!string.IsNullOrEmpty(LastName))
            {
                payload["ApellidoPaterno"] = LastName;
            }
            if (!string.IsNullOrEmpty(MiddleName))
            {
                payload["ApellidoMaterno"] = MiddleName;
            }
            if (!string.IsNullOrEmpty(FirstName))
            {
                payload["Nombre"] = FirstName;
            }

            // Save credentials order as they will be lost in API response
            string emailLogin = Email;
            string passwordLogin = password;

            System.Threading.Tasks.Task task = Remote.Instance.RequestString("POST", url, headers, payload,
            (RequestStatusEnum requestStatus, string response, string error) =>
            {
                string errorMessage = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // A successful registration body is not read; sign-in then stores the
                        // session through SessionController, and the callback fires once, from the
                        // sign-in.
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            SessionController.SignInWithCredentials(emailLogin, passwordLogin, token, plataforma,
                                (RequestStatusEnum o, string message) =>
                                {
                                    callback?.Invoke(o, message);
                                });
                        }
                        else
                        {
                            callback?.Invoke(requestStatus, errorMessage);
                        }
                    }
                    catch (System.Exception exception)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            errorMessage = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (System.Exception)
                        {
                            System.Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                            errorMessage = exception.Message;
                        }
                        callback?.Invoke(requestStatus, errorMessage);
                    }
                }
                else
                {
                    // An empty body reports the transport status and error as they are, even when
                    // the status is Success.
                    callback?.Invoke(requestStatus, errorMessage);
                }
            });
        }

        #region Sign in

        /// <summary>
        /// Works like Callback but also carries the parsed LoginResponse, which is null for
        /// validation warnings, empty bodies and failed parses.
        /// </summary>
        public delegate void ObjectCallback(RequestStatusEnum requestStatus, string message, LoginResponse userSessionController = null);

        /// <summary>
        /// Validates in order: empty id, empty password, then id format; each failure returns a
        /// Warning with a Spanish message and makes no request.
        /// </summary>
        internal static void SignInWithCredentials(string userId, string password, string token, SistemaOperativoEnum plataforma, ObjectCallback callback)
        {
            LoginResponse reponse;
            if (string.IsNullOrEmpty(userId))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El correo electrónico no debe estar vacío");
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "La contraseña no debe estar vacía");
                return;
            }
            // The id passes when it is a valid integer, a valid email, or the demo user name,
            // compared in lower case.
            if (!Extensions.IsValidInteger(userId) && !Extensions.IsValidEmail(userId) && userId.ToLower() != "text")
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El formato del correo electrónico es incorrecto");
                return;
            }
            // Because && binds tighter than ||, this matches either of two built-in demo
            // credential pairs; the first compares only the id case-insensitively, the second
            // compares both id and password that way.
            if (userId.ToLower() == "tester@demo.example" && password == "Imp12345" || userId.ToLower() == "text" && password.ToLower() == "text")
            {
                // Switches Remote into local demo mode and answers with a locally built user
                // instead of calling the server.
                Remote.Instance.UseLocalDemo = true;

                UserSessionController usuarioDemo = new UserSessionController()
                {
                    IsLocalTester = true,
                    UserId = 1,
                    CreditForNextLevel = 1888.50f,
                    CurrentDiscount = 5,
                    Email = "tester@demo.example",
                    LastName = "Demo",
                    MiddleName = "Usuario Prueba",
                    Level = MembershipLevelEnum.Silver,
                    FirstName = "Ejemplo",
                    NextDiscount = 7,
                    Picture = "https://via.placeholder.com/150"
                };

                // Sesion and Perfil are null, so SessionController's OnSignIn saves this Usuario
                // as it is and skips the profile and branch steps.
                reponse = new LoginResponse()
                {
                    Usuario = usuarioDemo,
                    AOT = string.Empty,
                    Bearer = string.Empty,
                    Sesion = null,
                    Perfil = null
                };

                // The success callback is delayed by the 1000 passed to DelayedResponse, and its
                // null message lets SessionController treat it as a real success.
                System.Threading.Tasks.Task task = Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, null, reponse);

                }, 1000);
            }
            else
            {
                Dictionary<string, object> payload = new Dictionary<string, object>()
                {
                    { "Clave", password},
                    { "Cuenta", userId},
                    { "Plataforma", plataforma }
                };
                // The FCM key is left out entirely when the token is empty.
                if (!string.IsNullOrEmpty(token))
                {
                    payload.Add("FCM", token);
                }
                SignInWithData(payload, callback);
            }
        }

        /// <summary>
        /// Posts the payload to ApiIniciarSesion and hands back the parsed LoginResponse; a body
        /// that is not a LoginResponse yields Error with a null response.
        /// </summary>
        internal static void SignInWithData(Dictionary<string, object> data, ObjectCallback callback)
        {
            string url = Remote.Instance.ApiIniciarSesion;
            Dictionary<string, string> headers = new Dictionary<string, string>() {
                { "Content-Type", "application/json" }
            };

            System.Threading.Tasks.Task task = Remote.Instance.RequestString("POST", url, headers, data,
            (RequestStatusEnum requestStatus, string response, string error) =>
            {
                LoginResponse loginResponse = null;

                string errorMessage = error;
                // With an empty body, the transport status and error are passed on with a null
                // LoginResponse.
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        loginResponse = JsonConvert.DeserializeObject<LoginResponse>(response);
                    }
                    catch (System.Exception exception)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            errorMessage = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (System.Exception)
                        {
                            System.Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                            errorMessage = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, errorMessage, loginResponse); // External Callback
            }); // Task
        }
        #endregion
    }
}
