/*
 * Builds endpoint addresses for three backends and sends requests to them, wrapping request bodies
 * in JWE tokens and unwrapping replies before passing a status, a body and an error message to a
 * callback. RequestString and BasicRequest classify the target path by the server address it
 * starts with, pick the real URL, and hand off to SimpleRequest.Instance. Each reply is read as a
 * JSON envelope whose "token" field is decrypted, and gateway replies carry a nested "data" token
 * that is decrypted again. Encryption and decryption both use one certificate, loaded from an
 * embedded PKCS#12 resource and cached in the singleton. ServerGateway must be set before gateway
 * calls, because every request reads it to classify the path and build the URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Garrino.Mobile.Controllers;
using Jose;

namespace Garrino.Mobile.Data
{
    /// <summary>
    /// Singleton that owns the cached certificate and all request and response processing; callers
    /// reach it through Instance.
    /// </summary>
    public class Remote
    {
        /// <summary>
        /// Instancia de tipo singleton.
        /// </summary>
        static readonly Remote _instance = new Remote();

        /// <summary>
        /// Instancia de tipo singleton.
        /// </summary>
        public static Remote Instance => _instance;

        /// <summary>
        /// URL de <c>Garrino_Firewall</c> server.
        /// </summary>
        public static string ServerFirewall => Encoding.UTF8.GetString(Convert.FromBase64String(Bitvise.Key));

        /// <summary>
        /// Dirección de <c>Garrino_Sincronizador</c> server.
        /// </summary>
        public static string ServerSincronizador => Encoding.UTF8.GetString(Convert.FromBase64String(Bitvise.Key4));

        /// <summary>
        /// URL de <c>Garrino_Gateway</c> server.
        /// </summary>
        public static string ServerGateway { get; set; }

        /// <summary>
        /// Dirección del sitio de Garrino.
        /// </summary>
        public static string GarrinoEnlace => "https://garrino.example";

        /// <summary>
        /// Indica si utilice simulaciones con respuestas del servicio en Local.
        /// </summary>
        public bool UseLocalDemo { get; set; } = false;

        /// <summary>
        /// Full Firewall URLs, so requests to them are classified as ApiFirewall and sent as-is,
        /// with the body wrapped in a token only when data is non-null.
        /// </summary>
        public string ApiUsuarioAsync => ServerFirewall + "/api/auth/sync";
        public string ApiIniciarSesion => ServerFirewall + "/api/auth/conectar";
        public string ApiRecuperarPassword => ServerFirewall + "/api/auth/recuperar";
        public string ApiNuevoSocio => ServerFirewall + "/api/auth/registro";
        public string ApiLogout => ServerFirewall + "/api/auth/logout";

        /// <summary>
        /// The {bucketId} and {version} parts are literal text here and are not filled in by this
        /// class.
        /// </summary>
        public string SincronizadorGetSincronizar => ServerSincronizador + "sincronizar?BucketId={bucketId}&Version={version}";
        public string SincronizadorGetRegistros => ServerSincronizador + "registros";

        /// <summary>
        /// Starts with ServerGateway, so it routes as a complete gateway URL; the response handler
        /// also matches this value to decide on the second, nested decryption.
        /// </summary>
        public string ApiGetSaldoFavor => ServerGateway + "gateway/getLastXTransactions";
        /// <summary>
        /// Suffix appended to ServerGateway to form the single endpoint that receives every short
        /// operation name.
        /// </summary>
        public string ApiGateway => "gateway";
        public string ApiNotificacion => "notificacion/";
        public string ApiCerrarSesion => "logout";

        #region URLs de direcciones
        /// <summary>
        /// Short names like these match no server prefix, so they route as gateway operations: the
        /// request goes to ServerGateway plus "gateway" and the name travels inside the encrypted
        /// token.
        /// </summary>
        public string ApiGetDirecciones => "getShippingAddressList";
        public string ApiAddDireccion => "addShippingAddress";
        public string ApiUpdateDireccion => "updateShippingAddress";
        #endregion

        #region URLs de Códigos Postales
        public string ApiGetColoniasCP => "queryByPostalCode";
        #endregion

        #region URLs de Datos de Facturación
        public string ApiGetFacturacionDatos => "getBillingAddress";
        public string ApiAddFacturacionDatos => "addBillingAddress";
        public string ApiUpdateFacturacionDatos => "updateBillingAddress";
        #endregion

        #region URLs de Favoritos
        public string ApiGetFavoritos => "getWishlistItems";
        public string ApiAddFavorito => "addItemToWishlist";
        public string ApiDeleteFavorito => "removeItemFromWishlist";
        public string ApiGetDisponidadProducto => "getInventoryByStore";
        #endregion

        #region URLs Carritos
        public string ApiGetCarrito => "summary";
        public string ApiAddCarrito => "addItemToOrder";
        public string ApiDeleteCarrito => "removeItemFromOrder";
        public string ApiUpdateCarrito => "setOrderByCommerceId";
        public string ApiCalcularTotalCarrito => "priceInfo";
        #endregion

        #region URLs de paqueterías
        public string ApiGetPaqueteria => "getShippingCarriers";
        public string ApiCalcularEnvio => "calculateShippingCost";
        public string ApiCalcularSeguroEnvio => "calculateShippingCost";
        #endregion

        #region URLs de descuentos
        public string ApiAddCodigoDescuento => "claimCoupon";
        #endregion

        #region URLs de ordenes
        public string ApiAddOrden => "applyPayment";
        public string ApiGetHistorialOrden => "getOrderHistory";
        public string ApiGetOrdenDetalle => "getOrderDetail";
        public string ApiGetSeguimientoEnvio => "getOrderShippingInfo";
        public string ApiGetTiendaDetalle => "getStoreById";
        public string ApiGetTiendasPickUp => "getPickupStores";
        public string ApiUpdatedefaultStore => "selectDefaultStore";
        public string ApiGetVentasSocio => "getCustomerSales";
        public string ApiGetTiendas => "";
        public string ApiGetVentaDetalle => "getOrderStoredSummary";
        public string ApiGetReferenciasPago => "getPaymentReferences";
        public string ApiDeleteCupon => "removeCoupon";
        public string ApiGetCupon => "getAppliedCoupon";
        #endregion

        #region URLs de productos
        public string ApiGetProductoDisponible => "checkAvailable";
        #endregion

        #region URLs de tiendas
        public string ApiGetStoreInfo => "getStoreInfo";
        public string ApiGetDisponidadProductoSinCumplimientoZonas => "getInventoryByStoreWithoutFulfillmentZones";
        #endregion

        /// <summary>
        /// Complete gateway URLs like this are posted directly, and the body is encrypted without
        /// the path wrapper.
        /// </summary>
        public string ApiGetFuncionalityRegistry => ServerGateway + "gateway/funcionalityregistry";

        public string ApiDeleteAccount => ServerGateway + "gateway/deleteAccount";

        #region URLs de Notificaciones
        public string ApiLeerNotificacion => ServerGateway + "notificacion/";
        public string ApiGetNotifiacacion => ServerGateway + "notificacion";
        public string ApiGetDetalleNotifiacacion => ServerGateway + "notificacion/";
        public string ApiGetNotificacionesPendientes => ServerGateway + "notificacion/pendientes";
        #endregion

        public string ApiGetRastreoEstafera => ServerGateway + "rastreo";

        public string ApiDownloadMedia => ServerGateway + "media/download";

        public string ApiPagoBanorte => ServerGateway + "banorte";

        public string ImagesAccess => "https://images.garrino.example/";

        /// <summary>
        /// Backing field for Certificate; stays null until first use.
        /// </summary>
        X509Certificate2 certificate;

        /// <summary>
        /// Lazily loads the PKCS#12 certificate used for both directions of JWE, so it must contain
        /// the private key as well as the public one.
        /// </summary>
        private X509Certificate2 Certificate
        {
            get
            {
                // Only the first access reads the resource; later accesses return the cached
                // instance.
                if (certificate == null)
                {
                    byte[] arrBytesCert;
                    var nameCert = "Garrino.Mobile.Droid.";
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // The resource name is the fixed prefix plus "key.p12"; the stream is copied
                    // to a byte array because X509Certificate2 is constructed from bytes here.
                    Stream stream = assembly.GetManifestResourceStream(nameCert + "key.p12");
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        arrBytesCert = memoryStream.ToArray();
                    }
                    // Opens the PKCS#12 bytes with the given password and caches the result in the
                    // field.
                    certificate = new X509Certificate2(arrBytesCert, "CERTIFICATE_PASSWORD");
                }
                return certificate;
            }
        }

        /// <summary>
        /// Waits the given delay, 1000 ms by default, then runs the action if it is non-null.
        /// </summary>
        public async Task DelayedResponse(Action action, int millisecondsDelay = 1000)
        {
            await Task.Delay(millisecondsDelay);
            action?.Invoke();
        }

        /// <summary>
        /// Sends one encrypted request and reports through callback; a non-null headers dictionary
        /// is modified in place, gaining XAUTH and SAP-ENC entries.
        /// </summary>
        public async Task RequestString(string method, string path, Dictionary<string, string> headers, object data, Callback callback)
        {
            // Order matters: Sincronizador is tested first, then Firewall, then a full gateway
            // URL; anything else is a gateway operation name. For example, "summary" becomes
            // APIGateway, while ServerGateway plus "rastreo" becomes APIGatewayCompleta.
            ApiEnum servidor = path.StartsWith(ServerSincronizador) ? ApiEnum.ApiSincronizador : path.StartsWith(ServerFirewall) ? ApiEnum.ApiFirewall : !String.IsNullOrEmpty(ServerGateway) && path.StartsWith(ServerGateway) ? ApiEnum.APIGatewayCompleta : ApiEnum.APIGateway;
            // X-Retry marks the single automatic retry; it is removed before sending so it never
            // reaches the server, and isRetry keeps the marker's effect for this call.
            bool isRetry = headers?.ContainsKey("X-Retry") ?? false;
            if (isRetry)
            {
                headers.Remove("X-Retry");
            }
            // Ensures later header writes and the retry path have a dictionary to use when the
            // caller passed null.
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }
            // Both gateway kinds carry the XAUTH header, taken from the local session data, which
            // can be null.
            if (servidor == ApiEnum.APIGateway || servidor == ApiEnum.APIGatewayCompleta)
            {
                headers["XAUTH"] = UserSessionController.GetLocalData()?.A;
            }
            // Added for every server kind, including Sincronizador.
            headers["SAP-ENC"] = "1";
            if (data != null)
            {
                // Logs the path only for requests that carry data.
                Console.WriteLine("[Remote] Request: {0}", path);
            }
            // Gateway operation names all go to one endpoint, ServerGateway plus ApiGateway; every
            // other kind uses the path unchanged.
            string ruta = servidor == ApiEnum.APIGateway ? ServerGateway + ApiGateway : servidor == ApiEnum.APIGatewayCompleta ? path : servidor == ApiEnum.ApiFirewall ? path : servidor == ApiEnum.ApiSincronizador ? path : String.Empty;
            // Body by kind: a complete gateway URL or Firewall gets {Token: JWE(data)} only when
            // data is non-null, otherwise null; a gateway operation always gets a token of {path
            // lowercased, data as JSON text, "{}" when null}, so "addItemToOrder" is sent as
            // "additemtoorder"; Sincronizador sends data unencrypted.
            var encodedToken = servidor == ApiEnum.APIGatewayCompleta && data != null ? (object)new Dictionary<string, string> { { "Token", JweEncode(data) } } : servidor == ApiEnum.APIGateway ? (object)new Dictionary<string, string>
            {
                { "Token", JweEncode(new { path = path.ToLower(), data = data == null ? JsonConvert.SerializeObject(new { }) : JsonConvert.SerializeObject(data) }) }
            } : servidor == ApiEnum.ApiFirewall && data != null ? (object)new Dictionary<string, string> { { "Token", JweEncode(data) } } : servidor == ApiEnum.ApiSincronizador ? data : null;
            var encoded = JsonConvert.SerializeObject(data);
            // The lambda runs when SimpleRequest finishes and turns the raw status, text and
            // exception into the Callback arguments.
            await SimpleRequest.Instance.RequestString(method, ruta, headers, encodedToken, (statusCode, stringResponse, exception) =>
            {
                RequestStatusEnum requestStatus = RequestStatusEnum.Error;
                string error = null;
                if (exception == null)
                {
                    try
                    {
                        // Sincronizador replies are passed through as received; every other reply
                        // must be a JSON envelope.
                        if (servidor != ApiEnum.ApiSincronizador)
                        {
                            Dictionary<string, string> r = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringResponse);
                            // A "message" field is kept as the error even when the status later
                            // turns out to be Success.
                            error = r == null ? null : r.ContainsKey("message") ? r["message"] : null;
                            // Missing "token" throws and lands in the catch; a failed decrypt
                            // yields null without throwing.
                            stringResponse = JweDecode(r["token"]);
                            //APIGateway o ruta que termina con getSaldoFavor o rastreo
                            if (servidor == ApiEnum.APIGateway || ruta.EndsWith(Instance.ApiGetSaldoFavor) || ruta.EndsWith(Instance.ApiGetRastreoEstafera))
                            {
                                if (!String.IsNullOrEmpty(stringResponse))
                                {
                                    Dictionary<string, string> rt = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringResponse);
                                    // The decrypted text must itself be a JSON object with a
                                    // "data" field, which holds another token; an empty data value
                                    // keeps the first decrypted text.
                                    var tengoData = rt["data"];
                                    if (!String.IsNullOrEmpty(tengoData))
                                    {
                                        stringResponse = JweDecode(tengoData);
                                    }
                                }
                            }
                        }
                        // For example, 200 gives Success, while 206 or any code from 300 up gives
                        // Warning.
                        requestStatus = statusCode < 300 && statusCode != 206 ? RequestStatusEnum.Success : RequestStatusEnum.Warning;
                    }
                    catch (Exception e)
                    {
                        // A reply that isn't the expected envelope (no token, no body, not JSON) is an error.
                        requestStatus = RequestStatusEnum.Error;
                        // Any parse or lookup failure discards the body and reports Error with the
                        // exception message appended.
                        stringResponse = null;
                        error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor.\n" + e.Message;
                    }
                    Console.WriteLine("[Remote] Decoded response: ({0})", statusCode);
                }
                else
                {
                    // Only WebException carries a status and an HTTP response, which drive the
                    // retry and message choices below.
                    var webException = exception as WebException;
                    if (webException != null)
                    {
                        var response = webException.Response as HttpWebResponse;
                        Console.Error.WriteLine("[Remote] WebException ({0}): {1}", response?.StatusCode, webException);
                        if (webException.Status == WebExceptionStatus.ReceiveFailure)
                        {
                            // The first receive failure is retried once; the retried call finds
                            // X-Retry, strips it, and on a second failure reports Error instead of
                            // retrying again.
                            if (!isRetry)
                            {
                                Console.WriteLine("[Remote] Receive failure. Retrying.");
                                headers["X-Retry"] = "1";
                                // Re-enters with the same arguments, and return skips this call's
                                // callback, so the caller hears only from the retried call.
                                RequestString(method, path, headers, data, callback);
                                return;
                            }
                            else
                            {
                                // Shows the HTTP status code when a response exists, otherwise the
                                // numeric WebExceptionStatus.
                                error = string.Format("No se ha podido realizar la petición correctamente. Intenta nuevamente por favor. ({0})\n{1}", (int?)response?.StatusCode ?? (int)webException.Status, webException.Message);
                            }
                        }
                        else if (response != null && response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            // An HTTP 500 keeps the status at Error with a fixed message.
                            error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor. (500)";
                        }
                        else
                        {
                            // Any other web failure is reported as Empty with a maintenance
                            // message instead of Error.
                            requestStatus = RequestStatusEnum.Empty;
                            error = "¡Estamos mejorando para ti! Te invitamos a visitar nuestra página web www.garrino.example";
                        }
                    }
                    else
                    {
                        Console.Error.WriteLine("[Remote] Exception: {0}", exception);
                        // Only an exception whose message is exactly "No connection" gets the
                        // connectivity text.
                        if (exception.Message == "No connection")
                        {
                            error = "No se detecta ninguna conexión a Internet. Verifica tus ajustes por favor.";
                        }
                        else
                        {
                            error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor.\n" + exception.Message;
                        }
                    }
                }
                // Called exactly once per request except on the retry path, which defers to the
                // retried call.
                callback?.Invoke(requestStatus, stringResponse, error);
            });
        }

        /// <summary>
        /// Headerless, bodiless version of RequestString: same routing, decryption and error
        /// mapping, with the single retry tracked by the isRetry parameter instead of a header.
        /// </summary>
        public async Task BasicRequest(string method, string path, Callback callback, bool isRetry = false)
        {
            ApiEnum servidor = path.StartsWith(ServerSincronizador) ? ApiEnum.ApiSincronizador : path.StartsWith(ServerFirewall) ? ApiEnum.ApiFirewall : !String.IsNullOrEmpty(ServerGateway) && path.StartsWith(ServerGateway) ? ApiEnum.APIGatewayCompleta : ApiEnum.APIGateway;
            string ruta = servidor == ApiEnum.APIGateway ? ServerGateway + ApiGateway : servidor == ApiEnum.APIGatewayCompleta ? path : servidor == ApiEnum.ApiFirewall ? path : servidor == ApiEnum.ApiSincronizador ? path : String.Empty;
            // Nothing is sent besides method and URL, so no XAUTH, SAP-ENC or token is added here.
            await SimpleRequest.Instance.BasicRequest(method, ruta, (statusCode, stringResponse, exception) =>
            {
                RequestStatusEnum requestStatus = RequestStatusEnum.Error;
                string error = null;
                if (exception == null)
                {
                    try
                    {
                        if (servidor != ApiEnum.ApiSincronizador)
                        {
                            Dictionary<string, string> r = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringResponse);
                            error = r == null ? null : r.ContainsKey("message") ? r["message"] : null;
                            stringResponse = JweDecode(r["token"]);
                            //APIGateway o ruta que termina con getSaldoFavor o rastreo
                            if (servidor == ApiEnum.APIGateway || ruta.EndsWith(Instance.ApiGetSaldoFavor) || ruta.EndsWith(Instance.ApiGetRastreoEstafera))
                            {
                                if (!String.IsNullOrEmpty(stringResponse))
                                {
                                    Dictionary<string, string> rt = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringResponse);
                                    var tengoData = rt["data"];
                                    if (!String.IsNullOrEmpty(tengoData))
                                    {
                                        stringResponse = JweDecode(tengoData);
                                    }
                                }
                            }
                        }
                        // Same mapping as in RequestString: below 300 and not 206 is Success,
                        // anything else is Warning.
                        requestStatus = statusCode < 300 && statusCode != 206 ? RequestStatusEnum.Success : RequestStatusEnum.Warning;
                    }
                    catch (Exception e)
                    {
                        // A reply that isn't the expected envelope (no token, no body, not JSON) is an error.
                        requestStatus = RequestStatusEnum.Error;
                        stringResponse = null;
                        error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor.\n" + e.Message;
                    }
                    Console.WriteLine("[Remote] Decoded response: ({0})", statusCode);
                }
                else
                {
                    var webException = exception as WebException;
                    if (webException != null)
                    {
                        var response = webException.Response as HttpWebResponse;
                        Console.Error.WriteLine("[Remote] WebException ({0}): {1}", response?.StatusCode, webException);
                        if (webException.Status == WebExceptionStatus.ReceiveFailure)
                        {
                            if (!isRetry)
                            {
                                Console.WriteLine("[Remote] Receive failure. Retrying.");
                                // The second call passes isRetry true, so a repeated receive
                                // failure reports an error instead of looping.
                                BasicRequest(method, path, callback, true);
                                return;
                            }
                            else
                            {
                                error = string.Format("No se ha podido realizar la petición correctamente. Intenta nuevamente por favor. ({0})\n{1}", (int?)response?.StatusCode ?? (int)webException.Status, webException.Message);
                            }
                        }
                        else if (response != null && response.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor. (500)";
                        }
                        else
                        {
                            // Non-500 web failures without a receive failure map to Empty, the
                            // same as in RequestString.
                            requestStatus = RequestStatusEnum.Empty;
                            error = "¡Estamos mejorando para ti! Te invitamos a visitar nuestra página web www.garrino.example";
                        }
                    }
                    else
                    {
                        Console.Error.WriteLine("[Remote] Exception: {0}", exception);
                        if (exception.Message == "No connection" )
                        {
                            error = "No se detecta ninguna conexión a Internet. Verifica tus ajustes por favor.";
                        }
                        else
                        {
                            error = "No se ha podido realizar la petición correctamente. Intenta nuevamente por favor.\n" + exception.Message;
                        }
                    }
                }
                // Not called on the retry path; the retried call invokes the callback instead.
                callback?.Invoke(requestStatus, stringResponse, error);
            });
        }

        /// <summary>
        /// Serializes value to JSON and encrypts it as a compact JWE for the certificate's public
        /// key.
        /// </summary>
        public string JweEncode(object value, bool returnError = false)
        {
            try
            {
                var publicKey = Certificate.GetRSAPublicKey();

                // RSA-OAEP wraps a random content key; A256CBC-HS512 encrypts and authenticates
                // the payload with it.
                return JWT.Encode(value, publicKey, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
            }
            catch (Exception e)
            {
                Console.WriteLine("[Remote] EncodeException: {0}", e);
                // On failure the caller gets null, or the exception text when returnError is true;
                // request bodies then carry a null Token.
                return returnError ? e.Message : null;
            }
        }

        /// <summary>
        /// Reverses JweEncode with the certificate's private key and returns the decrypted payload
        /// as text.
        /// </summary>
        public string JweDecode(string token, bool returnError = false)
        {
            try
            {
                // Null or empty input gives null without touching the certificate, which is why a
                // missing nested token is harmless.
                if (string.IsNullOrEmpty(token))
                    return null;

                // Same algorithms as JweEncode; a token made with other algorithms or keys fails
                // and falls to the catch.
                var privateKey = Certificate.GetRSAPrivateKey();
                return JWT.Decode(token, privateKey, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
            }
            catch (Exception e)
            {
                Console.WriteLine("[Remote] DecodeException: {0}", e);
                return returnError ? e.Message : null;
            }
        }

        /// <summary>
        /// Receives the outcome status, the decoded body (null on errors) and an error message,
        /// which can be non-null even on Success.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string response, string error);
    }
}
