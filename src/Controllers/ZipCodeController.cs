/*
 * Looks up the neighbourhoods that share a five-character postal code, either from a fixed demo
 * list or from the remote colonies API, and passes them to the caller through the callback, sorted
 * by Colony. The private Output and list classes mirror the response JSON, and each entry is
 * copied into a new ZipCodeController. Each outcome is reported through the callback, and the list
 * argument is left null whenever the lookup fails.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Controllers
{
    public class ZipCodeController : Models.ZipCode
    {
        /// <summary>
        /// The list defaults to null, so calls that report an error or a warning can leave it out.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message, List<ZipCodeController> list = null);
        public static void GetRemoteDataForZipCode(string zipCode, Callback callback)
        {
            // Only the length is checked. A null code also fails here, because null?.Length is
            // null, while any five characters, digits or not, pass.
            if (zipCode?.Length != 5)
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El código postal tiene un formato incorrecto.");
                return;
            }
            // Demo mode answers with three fixed Monterrey colonies that carry the requested code,
            // through DelayedResponse with a delay argument of 1000.
            if (Remote.Instance.UseLocalDemo)
            {
                List<ZipCodeController> list = new List<ZipCodeController>();
                list.Add(new ZipCodeController { Id = 1, City = "Monterrey", Colony = "Centro", Country = "México", Municipality = "Monterrey", PostalCode = zipCode, State = "Nuevo León" });
                list.Add(new ZipCodeController { Id = 2, City = "Monterrey", Colony = "Las Flores", Country = "México", Municipality = "Monterrey", PostalCode = zipCode, State = "Nuevo León" });
                list.Add(new ZipCodeController { Id = 3, City = "Monterrey", Colony = "Los Cerros", Country = "México", Municipality = "Monterrey", PostalCode = zipCode, State = "Nuevo León" });

                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, null, list);
                }, 1000);
                return;
            }
            Dictionary<String, String> headers = new Dictionary<String, String>() { { "Content-Type", "application/json" } };
            // The code is sent as the postalCode field of the POST body.
            Dictionary<String, Object> parameters = new Dictionary<String, Object>() { { "postalCode", zipCode } };
            
            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetColoniasCP, headers, parameters, (requestStatus, response, error) => {
                string message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        ZipCodeOuput zipCodeOuput = JsonConvert.DeserializeObject<ZipCodeOuput>(response);
                        List<ZipCodeController> lista = new List<ZipCodeController>();

                        // A response without Output still succeeds, with an empty list.
                        if(zipCodeOuput.Output != null)
                        {
                            zipCodeOuput.Output.ForEach(cp =>
                            {
                                // Id is not set on these entries, unlike the demo rows.
                                lista.Add(new ZipCodeController()
                                {
                                    City = cp.City,
                                    State = cp.State,
                                    Country = cp.Country,
                                    Colony = cp.Colony,
                                    PostalCode = cp.PostalCode,
                                    Municipality = cp.Municipality,
                                });
                            });
                        }
                        
                        // Entries are ordered by Colony with the default string comparer, and the
                        // transport status and error text pass through unchanged.
                        callback?.Invoke(requestStatus, message, lista.OrderBy(p => p.Colony).ToList());
                    }
                    catch (Exception e)
                    {
                        // A body of JSON null leaves zipCodeOuput null, so the Output check throws
                        // into this branch. A bare JSON string body becomes the message.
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
                        callback?.Invoke(requestStatus, message);
                    }
                }
                else
                {
                    // An empty body reports whatever status and error the transport gave, with no
                    // list.
                    callback?.Invoke(requestStatus, message);
                }
            });
            return; 
        }

        class ZipCodeOuput
        {
            public List<ZipCodeList> Output { get; set; }
        }

        class ZipCodeList
        {
            public String Municipality { get; set; }
            public String State { get; set; }
            public String City { get; set; }
            public String Country { get; set; }
            public String PostalCode { get; set; }
            public String Colony { get; set; }
        }
    }
}
