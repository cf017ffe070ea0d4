/*
 * Stores a user's delivery addresses in the local SQLite store and keeps them in step with the
 * remote API, with one class serving as both the stored row and its controller.
 * GetRemoteDataForUser posts the profile id and, on a "success" status, replaces every local
 * address with the server's list. CreateOrUpdateRemoteData posts one address, then calls
 * GetRemoteDataForUser and answers its own caller only once that refresh returns. In demo mode
 * both methods skip the network, write locally and report success after one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using SQLite;

namespace Garrino.Mobile.Controllers
{
    public class AddressController : Address
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// Output is a positional array: element 0 carries Status and element 1 carries
        /// AddressList. One class models both elements, so each element leaves the other property
        /// null.
        /// </summary>
        class AddressOutput
        {
            public List<AddressResponse> Output { get; set; }
        }

        class AddressResponse
        {
            public string Status { get; set; }
            public List<AddressController> AddressList { get; set; }
        }

        /// <summary>
        /// Only Output[0] is read: a non-empty Status means the save was accepted, otherwise a
        /// non-empty Error carries the rejection text.
        /// </summary>
        class AdminAddressOutput
        {
            public List<AdminAddressResponse> Output { get; set; }
        }

        class AdminAddressResponse
        {
            public string Status { get; set; }
            public string Error { get; set; }
        }

        public string FullAddress
        {
            get
            {
                // Builds three lines: street with building and door numbers plus colony, then
                // city, state and country, then postal code. The demo address has a null
                // DoorNumber, so its first line is "Azucenas #123 , Col. Las Flores", because
                // concatenation turns null into empty text.
                return Address1 + " #" + BuildingNumber + " " + DoorNumber + ", Col. " + Colony + "\n" + City + ", " + State + ", " + Country + "\nC.P. " + PostalCode;
            }
        }

        public static void DeleteAllLocalData()
        {
            // ToList loads every row before any deletion, so the loop never walks a live query
            // while rows disappear, and each deletion goes through DeleteLocal's logging.
            var addreses = Local.Instance.Table<AddressController>().ToList();

            addreses.ForEach(item =>
            {
                item.DeleteLocal();
            });
        }

        public static List<AddressController> GetAllLocalData()
        {
            return Local.Instance.Table<AddressController>().ToList();
        }

        public static AddressController GetLocalDataForId(string id)
        {
            // Any exception from the lookup becomes null, so callers test for null instead of
            // catching.
            try
            {
                return Local.Instance.Get<AddressController>(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void GetRemoteDataForUser(long userId, Callback callback)
        {
            if (userId <= 0)
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El identificador de usuario es inválido");
                return;
            }

            if (Remote.Instance.UseLocalDemo)
            {
                // The sample address is seeded only while the table is empty, so repeated demo
                // calls keep a single row; success then arrives after 1000 ms with a null message.
                if (Local.Instance.Table<AddressController>().Count() < 1)
                {
                    var addressDemo = new AddressController
                    {
                        Address1 = "Azucenas",
                        Address3 = "Frente al parque Las Flores",
                        AddressNickName = "Casa",
                        BuildingNumber = "123",
                        City = "Monterrey",
                        Colony = "Las Flores",
                        Country = "México",
                        County = "Monterrey",
                        PostalCode = "86000",
                        State = "Nuevo León",
                        PhoneNumber = "9876543210",
                        ProfileId = userId
                    };
                    addressDemo.SaveLocal();
                }

                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, null);
                }, 1000);
                return;
            }

            var url = Remote.Instance.ApiGetDirecciones;

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var parameters = new Dictionary<string, object>
            {
                { "profileId", userId }
            };

            Remote.Instance.RequestString("POST", url, headers, parameters, (requestStatus, response, error) =>
            {
                // The message starts as the transport error and the status as the transport
                // status; an empty body passes both through untouched.
                var message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var output = JsonConvert.DeserializeObject<AddressOutput>(response);
                        // Only a "success" status touches local data. The table is cleared before
                        // Output[1].AddressList is inserted, so the local store mirrors the server
                        // and an address removed remotely disappears here too; a success whose
                        // list is null leaves the table empty.
                        if (output != null && output.Output[0].Status == "success")
                        {
                            DeleteAllLocalData();

                            if (output.Output[1].AddressList != null)
                            {
                                output.Output[1].AddressList.ForEach(item =>
                                {
                                    item.SaveLocal();
                                });
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception during parsing or saving marks the result as Error. The
                        // body is then tried as a bare JSON string for the message, falling back
                        // to the exception text.
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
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

        /// <summary>
        /// Name fields come from the current session rather than from this address, and AddressId
        /// decides whether the request goes to the add endpoint or the update endpoint.
        /// </summary>
        public void CreateOrUpdateRemoteData(Callback callback)
        {
            if (Remote.Instance.UseLocalDemo)
            {
                SaveLocal();

                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, "La dirección ha sido guardada con éxito");
                }, 1000);
                return;
            }

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };
            var sessionInfo = UserSessionController.GetLocalData();
            var parameters = new Dictionary<string, object>
            {
                { "city", City },
                { "postalCode", PostalCode },
                { "address1", Address1 },
                { "address3", Address3 },
                { "state", State },
                { "addressNickName", AddressNickName },
                { "firstName", sessionInfo.FirstName },
                { "middleName", sessionInfo.MiddleName },
                { "lastName", sessionInfo.LastName },
                { "phoneNumber", PhoneNumber },
                { "country", Country },
                { "county", City },
                { "colony", Colony },
                { "buildingNumber", BuildingNumber },
                { "doorNumber", DoorNumber }
            };
            // An empty AddressId means a new address. An existing id is both routed to the update
            // endpoint and sent as AddressId, so the server knows which record to change.
            var url = string.IsNullOrEmpty(AddressId) ? Remote.Instance.ApiAddDireccion : Remote.Instance.ApiUpdateDireccion;
            if (!string.IsNullOrEmpty(AddressId))
            {
                parameters["AddressId"] = AddressId;
            }

            Remote.Instance.RequestString("POST", url, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var adminAddress = JsonConvert.DeserializeObject<AdminAddressOutput>(response);

                        // A non-empty Status counts as accepted. If the transport succeeded, the
                        // message becomes the configured DireccionGuardada text; otherwise it is
                        // the Status text itself. The list is then refetched for the session's
                        // profile, and once that refresh answers the caller gets Success with this
                        // message, whatever the refresh's own result.
                        if (!string.IsNullOrEmpty(adminAddress.Output[0].Status))
                        {
                            var currentSession = UserSessionController.GetLocalData();
                            message = adminAddress.Output[0].Status;
                            if (requestStatus == RequestStatusEnum.Success)
                            {
                                message = ParametroController.GetParametroValor("DireccionGuardada");
                            }
                            GetRemoteDataForUser(currentSession.ProfileId, (r, mensaje) =>
                            {
                                callback?.Invoke(RequestStatusEnum.Success, message);
                            });
                        }
                        else if (!string.IsNullOrEmpty(adminAddress.Output[0].Error))
                        {
                            // An Error without a Status turns the outcome into Error, carrying the
                            // server's text.
                            message = adminAddress.Output[0].Error;
                            requestStatus = RequestStatusEnum.Error;

                            callback?.Invoke(requestStatus, message);
                        }
                        else
                        {
                            callback?.Invoke(requestStatus, message);
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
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
                    callback?.Invoke(requestStatus, message);
                }
            });
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[AddressController] Deleting id{0}…", AddressId);
            Local.Instance.Delete(this);
            Console.WriteLine("[AddressController] Deleted id{0}.", AddressId);
        }

        /// <summary>
        /// InsertOrReplace upserts on the row key: saving an address that already has a row
        /// replaces it instead of adding a second one.
        /// </summary>
        public void SaveLocal()
        {
            Console.WriteLine("[AddressController] Saving id{0}…", AddressId);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[AddressController] Saved id{0}.", AddressId);
        }
    }
}
