/*
 * Fetches the shipping carriers available for a postal code from a remote API and stores them as
 * rows of the local SQLite table for PaqueteriaController, which GetAllLocalData reads back. The
 * table is emptied before the request is sent, so after a failed or empty reply it stays empty.
 * The caller learns the outcome only through the Callback, as a status and a message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Android.Locations;
using Android.OS;
using Garrino.Mobile.Data;
using JsonObject = System.Collections.Generic.Dictionary<string, object>;

namespace Garrino.Mobile.Controllers
{
    public class PaqueteriaController : Garrino.Mobile.Models.Paqueteria
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        public static void GetPaqueriaRemote(string codigoPostal, Callback callback)
        {

            var url = Remote.Instance.ApiGetPaqueteria;
            var headers = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            var paqueteriaJson = ParametroController.GetParametroValor("PaqueteriaResponse");

            var body = new Dictionary<string, object>()
            {
                 { "postalCode", codigoPostal },
                 { "isTransient", false }
            };

            // Runs before RequestString, so the old carriers are gone even if the request never
            // succeeds.
            DeleteAllLocalData();

            Remote.Instance.RequestString("POST", url, headers, body,
                (RequestStatusEnum requestStatus, String response, String error) =>
                {
                    string mensaje = error;
                    // With an empty response, the callback gets the status and error exactly as
                    // Remote reported them.
                    if (!string.IsNullOrEmpty(response))
                    {
                        try
                        {
                            PaqueteriaResponse res = JsonConvert.DeserializeObject<PaqueteriaResponse>(response);
                            if (res != null && res.ShippingCarriers != null)
                            {
                                // Each carrier is deserialized directly as a PaqueteriaController,
                                // so it can be saved with InsertOrReplace without mapping.
                                res.ShippingCarriers.ForEach(paqueteria =>
                                {
                                    paqueteria.SaveLocal();
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A body that is not a carrier list counts as an error. If it parses
                            // as a plain JSON string such as "\"Sin cobertura\"", that text
                            // becomes the message; otherwise the exception message is used.
                            requestStatus = RequestStatusEnum.Error;
                            {
                                try
                                {
                                    mensaje = JsonConvert.DeserializeObject<String>(response);
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                                    Console.WriteLine(ex);
                                    mensaje = ex.Message;
                                }
                            }
                        }
                    }

                    callback?.Invoke(requestStatus, mensaje);
                });
        }
        public static List<PaqueteriaController> GetAllLocalData()
        {
            return Local.Instance.Table<PaqueteriaController>().ToList();
        }
        /// <summary>
        /// Loads all rows into memory and deletes them one at a time, logging each Id before and
        /// after.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var paqueterias = Local.Instance.Table<PaqueteriaController>().ToList();
            paqueterias.ForEach(item =>
            {
                item.DeleteLocal();
            });
        }
        public void DeleteLocal()
        {
            Console.WriteLine("[PaqueteriaController] Deleting id{0}…", this.Id);

            Local.Instance.Delete(this);

            Console.WriteLine("[PaqueteriaController] Deleted id{0}.", this.Id);
        }
        public void SaveLocal()
        {
            Local.Instance.InsertOrReplace(this);
        }

        /// <summary>
        /// Shape of the reply body. Newtonsoft matches the shippingCarriers key to this property
        /// regardless of case, and a missing key leaves it null, which the callback checks.
        /// </summary>
        private class PaqueteriaResponse
        {
            public List<PaqueteriaController> ShippingCarriers { get; set; }
        }
    }
}
