/*
 * Coordinates sign-in, re-sign-in, sign-out and account deletion on top of UserSessionController's
 * requests. Each sign-in method passes a callback that first applies the LoginResponse to local
 * storage and then forwards the status and message to the caller. OnSignIn builds a fresh session
 * record, while OnResignIn updates the stored one. Because of this order, stored state is already
 * updated when the caller's callback runs. SignOut clears every local table the session relies on,
 * while SignOutRemote and DeleteAccountRemote only relay the server result and leave local data in
 * place.
 */
using Garrino.Mobile.Data;
using Garrino.Mobile.Entidades;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Garrino.Mobile.Controllers
{
    public class SessionController
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        #region Sign in

        /// <summary>
        /// Validation and the demo shortcut happen in UserSessionController.SignInWithCredentials;
        /// this wrapper only decides whether the result is stored.
        /// </summary>
        public static void SignInWithCredentials(string userId, string password, string token, SistemaOperativoEnum plataforma, SessionController.Callback callback)
        {
            UserSessionController.SignInWithCredentials(userId, password, token, plataforma, new UserSessionController.ObjectCallback((RequestStatusEnum requestStatus, string message, LoginResponse userSession) =>
            {
                // Validation warnings arrive with a message and no response, so requiring Success
                // with an empty message keeps them from touching local storage.
                if (requestStatus == RequestStatusEnum.Success && string.IsNullOrEmpty(message))
                {
                    OnSignIn(userSession, userId, password);
                }

                callback?.Invoke(requestStatus, message);
            }));
        }

        /// <summary>
        /// Sends the same request as sign-in, but a successful result refreshes the stored session
        /// record through OnResignIn instead of creating a new one, so the saved login and password
        /// stay as they were.
        /// </summary>
        public static void ResignInWithCredentials(string userId, string password, string fcm, SistemaOperativoEnum plataforma, SessionController.Callback callback)
        {
            UserSessionController.SignInWithCredentials(userId, password, fcm, plataforma, new UserSessionController.ObjectCallback((RequestStatusEnum requestStatus, string message, LoginResponse userSession) =>
            {
                if (requestStatus == RequestStatusEnum.Success && string.IsNullOrEmpty(message))
                {
                    OnResignIn(userSession);
                }

                callback?.Invoke(requestStatus, message);
            }));
        }

        /// <summary>
        /// Sends every field in one payload, repeating the password as confirmation and always
        /// including the FCM entry, even when the token is empty; the credential path instead
        /// leaves out an empty token.
        /// </summary>
        public static void SignInWithDatas(string email, string password, string memberNumber, string telefono, string token, SistemaOperativoEnum plataforma, Callback callback)
        {
            Dictionary<string, object> payload = new Dictionary<string, object>()
            {
                { "Cuenta", email},
                { "NoMenbresia", memberNumber},
                { "Clave", password},
                { "ClaveConfirmacion", password},
                { "Telefono", telefono},
                { "FCM", token},
                { "Plataforma", plataforma }
            };

            UserSessionController.SignInWithData(payload, new UserSessionController.ObjectCallback((RequestStatusEnum requestStatus, string message, LoginResponse userSession) =>
            {
                // The response is applied whatever the status; when the request yields no
                // LoginResponse, OnSignIn receives null and stores nothing.
                OnSignIn(userSession, email, password);
                callback?.Invoke(requestStatus, message);
            }));
        }
        #endregion

        #region Sign out
        /// <summary>
        /// Clears every local table tied to the signed-in user; no server call is made, so pair it
        /// with SignOutRemote when the server session must end too.
        /// </summary>
        public static void SignOut()
        {
            ProductController.DeleteAllLocalData();
            AddressController.DeleteAllLocalData();
            CartController.DeleteAllLocalData();
            NotificationController.DeleteAllLocalData();
            OrderController.DeleteAllLocalData();
            RegistryKeyController.DeleteAllLocalData();
            UserPreferencesController.DeleteAllLocalData();
            UserSessionController.DeleteAllLocalData();
            SaldoFavorController.DeleteAllLocalData();
            PaqueteriaController.DeleteAllLocalData();
            // Coupons are held in memory rather than in a table, so they are reset separately, to
            // an empty list rather than null.
            CartController.Cupones = new List<string>();
        }

        /// <summary>
        /// Relays the server result unchanged; local data is kept, so callers still need SignOut to
        /// clear it.
        /// </summary>
        public static void SignOutRemote(string user, Callback callback)
        {
            UserSessionController.SignOutRemote(user, new UserSessionController.Callback((RequestStatusEnum requestStatus, string message) =>
            {
                callback?.Invoke(requestStatus, message);
            }));
        }

        /// <summary>
        /// Only forwards the server result; the stored session and data remain until SignOut is
        /// called.
        /// </summary>
        public static void DeleteAccountRemote(string user, string password, SistemaOperativoEnum platform, string fcmToken, string membershipNumber, Callback callback)
        {
            UserSessionController.DeleteAccountRemote(user, password, platform, fcmToken, membershipNumber, new UserSessionController.Callback((RequestStatusEnum requestStatus, string message) =>
            {
                callback?.Invoke(requestStatus, message);
            }));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Stores a new session record built from the response, including the typed login and
        /// password, then updates the server gateway and the saved preferred server.
        /// </summary>
        static void OnSignIn(LoginResponse loginResponse, string usario, string password)
        {
            // A null response leaves all stored data unchanged.
            if (loginResponse != null)
            {
                // When Perfil is null, as in the demo response, the record supplied in
                // loginResponse.Usuario is saved as it is.
                if (loginResponse.Perfil != null)
                {

                    loginResponse.Usuario = new UserSessionController
                    {
                        A = loginResponse.Bearer,
                        ProfileId = loginResponse.Perfil.ProfileId,
                        Login = loginResponse.Perfil.Login,
                        CustomerId = loginResponse.Perfil.CustomerId,
                        FirstName = loginResponse.Perfil.FirstName,
                        MiddleName = loginResponse.Perfil.MiddleName,
                        LastName = loginResponse.Perfil.LastName,
                        MembershipNumber = loginResponse.Perfil.MembershipNumber,
                        MembershipLevel = loginResponse.Perfil.MembershipLevel,
                        DiscountPercentage = loginResponse.Perfil.DiscountPercentage,
                        PrimeraCompraRealizada = loginResponse.Perfil.FirstPurchaseCompleted || loginResponse.Perfil.MigratedCustomers,
                        UserId = loginResponse.Sesion.UsuarioId,
                        SesionId = loginResponse.Sesion.SesionId,
                        Usuario = usario,
                        Password = password,
                        LoginVista = true,
                    };

                    // Branch ids are resolved from the store name against branches already saved
                    // locally; without a store name the new record gets no branch ids.
                    if (loginResponse.Perfil.DefaultStore != null && !string.IsNullOrEmpty(loginResponse.Perfil.DefaultStore.Name))
                    {
                        // Assigning null through these setters clears the ids and calls SaveLocal,
                        // so the ids must be set after them, as the next lines do.
                        loginResponse.Usuario.DefaultBranch = null;
                        loginResponse.Usuario.CurrentBranch = null;
                        // If no local branch matches the name, both ids end up null.
                        BranchController _branch = BranchController.GetLocalDataForNombre(loginResponse.Perfil.DefaultStore.Name);
                        loginResponse.Usuario.DefaultBranchId = _branch?.Id;
                        loginResponse.Usuario.CurrentBranchId = _branch?.Id;
                    }
                }

                // The session is stored before the AOT and preference steps, so it exists locally
                // even if those later steps throw.
                loginResponse.Usuario.SaveLocal();

                // An empty AOT keeps the current Remote.ServerGateway.
                if (!string.IsNullOrEmpty(loginResponse.AOT))
                {
                    // The decoded text is read as a flat JSON object of strings, and its "Valor"
                    // entry becomes the new gateway.
                    string acme = Remote.Instance.JweDecode(loginResponse.AOT);
                    System.Collections.Generic.Dictionary<string, string> dict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(acme);
                    string aot = dict["Valor"];
                    Remote.ServerGateway = aot;
                }

                UserPreferencesController preferencias = UserPreferencesController.GetLocalData();
                // Stores whatever gateway is current after the AOT step, so the preference matches
                // Remote.ServerGateway even when AOT was empty.
                preferencias.PreferedServer = Remote.ServerGateway;
                preferencias.SaveLocal();
            }
        }

        /// <summary>
        /// Updates the already stored session in place from the response; Usuario, Password and
        /// LoginVista keep their stored values, and nothing happens when no session is stored.
        /// </summary>
        static void OnResignIn(LoginResponse loginResponse)
        {
            if (loginResponse != null)
            {
                UserSessionController user = UserSessionController.GetLocalData();
                if (user != null)
                {
                    user.A = loginResponse.Bearer;
                    user.ProfileId = loginResponse.Perfil.ProfileId;
                    user.Login = loginResponse.Perfil.Login;
                    user.CustomerId = loginResponse.Perfil.CustomerId;
                    user.FirstName = loginResponse.Perfil.FirstName;
                    user.MiddleName = loginResponse.Perfil.MiddleName;
                    user.LastName = loginResponse.Perfil.LastName;
                    user.MembershipNumber = loginResponse.Perfil.MembershipNumber;
                    user.MembershipLevel = loginResponse.Perfil.MembershipLevel;
                    user.DiscountPercentage = loginResponse.Perfil.DiscountPercentage;
                    user.UserId = loginResponse.Sesion.UsuarioId;
                    user.SesionId = loginResponse.Sesion.SesionId;
                    user.PrimeraCompraRealizada = loginResponse.Perfil.FirstPurchaseCompleted || loginResponse.Perfil.MigratedCustomers;

                    // Uses the same branch lookup as OnSignIn; each setter below also saves the
                    // record immediately.
                    if (loginResponse.Perfil.DefaultStore != null && !string.IsNullOrEmpty(loginResponse.Perfil.DefaultStore.Name))
                    {
                        user.DefaultBranch = null;
                        user.CurrentBranch = null;
                        BranchController _branch = BranchController.GetLocalDataForNombre(loginResponse.Perfil.DefaultStore.Name);
                        // The DefaultBranch setter above has already cleared DefaultBranchId, so
                        // when the store name is unknown both ids become null.
                        user.DefaultBranchId = _branch == null ? user.DefaultBranchId : _branch.Id;
                        user.CurrentBranchId = _branch == null ? user.DefaultBranchId : _branch.Id;
                    }

                    // Applies the same AOT handling as OnSignIn, before the final save; the
                    // preferred-server preference is not updated here.
                    if (!string.IsNullOrEmpty(loginResponse.AOT))
                    {
                        string acme = Remote.Instance.JweDecode(loginResponse.AOT);
                        System.Collections.Generic.Dictionary<string, string> dict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(acme);
                        string aot = dict["Valor"];
                        Remote.ServerGateway = aot;
                    }

                    // Persists the refreshed fields through InsertOrReplace, overwriting the
                    // stored row.
                    user.SaveLocal();
                }
            }
        }
        #endregion
    }
}
