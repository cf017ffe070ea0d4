/*
 * Fetches the sync credentials from the user API with a GET and copies the user and key into
 * static fields on CouchBase.DatabaseManager, where later database setup such as
 * ParametroController.InicializarCatalogo reads the user. The caller learns the outcome only
 * through the callback.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Controllers
{
    public class GatewayController : Models.Gateway
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        public static void GetRemoteCredenciales(Callback callback)
        {
            String urlApi = Remote.Instance.ApiUsuarioAsync;
            Dictionary<String, String> headers = new Dictionary<String, String>() { { "Content-Type", "application/json" } };
            Console.Write("[cbli url credenciales:]" + urlApi);

            // The request sends no body; the lambda receives the transport status, the raw body
            // and the error text, and it ends in a single callback call whatever happened before.
            Remote.Instance.RequestString("GET", urlApi, headers, null, (requestStatus, response, error) => {
                string message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        Models.Gateway credenciales = JsonConvert.DeserializeObject<Models.Gateway>(response);

                        CouchBase.DatabaseManager.User = credenciales.Usuario;
                        CouchBase.DatabaseManager.Codigo = credenciales.Clave;
                        Console.Write("[cbli usuario cb:]" + credenciales.Usuario);

                    }
                    catch (Exception e)
                    {
                        // A body that does not parse as a Gateway object turns the status to
                        // Error; if the body is a bare JSON string, that string becomes the
                        // message, and otherwise the exception text does.
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<String>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(e);
                            message = e.Message;
                        }
                    }
                }
                callback?.Invoke(requestStatus, message);
            });
        }
    }
}
