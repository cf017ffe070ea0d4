/*
 * Caches the user's billing (RFC) records locally and keeps them in step with the server.
 * GetRemoteDataForUser replaces the cache with the list the server returns, or seeds one demo
 * record. CreateOrUpdateRemoteData posts this record to the add or update endpoint and, on
 * success, reloads the list through GetRemoteDataForUser before reporting. Responses arrive as an
 * Output list whose entries carry status, error and address data by position.
 */
using System.Collections.Generic;
using System.Linq;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
	///<summary>
	///Controlador<see cref="RegistryKeyController"/>
	///Este controlador contiene la informacion de
	///la tabla "RegistryKey".
	///</summary>
	public class RegistryKeyController : RegistryKey
	{
		public delegate void Callback(RequestStatusEnum requestStatus, string message);

		public static void DeleteAllLocalData()
		{
			var data = Local.Instance.Table<RegistryKeyController>().ToList();
			data.ForEach(item => item.DeleteLocal());
		}

		public static List<RegistryKeyController> GetAllLocalData()
		{
			return Local.Instance.Table<RegistryKeyController>().ToList();
		}

		/// <summary>
		/// Looks up a record by a string id and returns null when the lookup throws.
		/// </summary>
		public static RegistryKeyController GetLocalDataForId(string id)
		{
			try
			{
				return Local.Instance.Get<RegistryKeyController>(id);
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a Warning for non-positive ids. In demo mode a sample record is saved only when
		/// the table is empty, so repeated calls do not add more.
		/// </summary>
		public static void GetRemoteDataForUser(long userId, Callback callback)
		{
			if (userId <= 0)
			{
				callback?.Invoke(RequestStatusEnum.Warning, "El identificador de usuario es inválido");
				return;
			}
            
			if (Remote.Instance.UseLocalDemo)
			{
				var count = Local.Instance.Table<RegistryKeyController>().Count();
				if (count < 1)
				{
					var registroDemo = new RegistryKeyController
					{
						AddressNickName = "Cliente de Ejemplo Demo",
						RfcCode = "DEMO991231ZXC"
					};
					registroDemo.SaveLocal();
				}
				Remote.Instance.DelayedResponse(() => callback?.Invoke(RequestStatusEnum.Success, null), 1000);
				return;
			}


			var uri = Remote.Instance.ApiGetFacturacionDatos;

			var headers = new Dictionary<string, string>
			{
				{ "Content-Type", "application/json" }
			};

			var body = new Dictionary<string, object>
			{
				{ "profileId", userId }
			};

			// POSTs the profile id and expects Output[0] to carry the status and Output[1] the
			// BillingAddress list. An Output with fewer entries throws, and the catch reports it
			// as Error.
			Remote.Instance.RequestString("POST", uri, headers, body, (requestStatus, response, error) =>
			{
				var message = error;
				// If we have data let evaluate it otherwise just finish
				if (!string.IsNullOrEmpty(response))
				{
					try
					{
						var data = JsonConvert.DeserializeObject<AddressOutput>(
							response);

						if (data != null)
						{
							if (data.Output[0].Status == "success")
							{
								// Only a "success" status replaces the cache: all rows are
								// deleted, then each returned address is saved. A null list leaves
								// the cache empty.
								DeleteAllLocalData();

								if (data.Output[1].BillingAddress!=null)
								{
									data.Output[1].BillingAddress.ForEach(item => item.SaveLocal());
								}
							}
						}


					}
					//EVALUATE AND CATCH POSIBLE ERROR ON JSON PARSER
					catch (System.Exception exception)
					{
						requestStatus = RequestStatusEnum.Error;
						try
						{
							message = JsonConvert.DeserializeObject<string>(response);
						}
						catch (System.Exception)
						{
							System.Console.WriteLine("[JsonObject] Unkown type: {0}", response);
							System.Console.WriteLine(exception);
							message = exception.Message;
						}
					}
				}

				callback?.Invoke(requestStatus, message);
			});
		}
		/// <summary>
		/// When agregar is true the add endpoint is used, otherwise the update endpoint. Each
		/// outcome reports through the callback: from the reload on success, directly on a server
		/// error, in the catch, or when the response is empty.
		/// </summary>
		public void CreateOrUpdateRemoteData(bool agregar, Callback callback)
		{


			// Demo mode only saves locally and reports a fixed success message.
			if (Remote.Instance.UseLocalDemo)
			{
				//Local Save
				SaveLocal();

				Remote.Instance.DelayedResponse(() => callback?.Invoke(RequestStatusEnum.Success, "El RFC ha sido guardado con éxito"), 1000);


				return;
			}

			var headers = new Dictionary<string, string>
			{
				{ "Content-Type", "application/json" }
			};

			var userSessionController = UserSessionController.GetLocalData();

			var body = new Dictionary<string, object>
			{
				{ "rfcCode", this.RfcCode },
				{ "city", this.City },
				{ "postalCode", this.PostalCode },
				{ "address1", this.Address1 },
				{ "state", this.State },
				{ "addressNickName", this.AddressNickName },
				{ "phoneNumber", this.PhoneNumber },
				{ "country", this.Country },
				{ "county", this.City },
				{ "colony", this.Colony },
				{ "buildingNumber", this.BuildingNumber },
				{ "doorNumber", this.DoorNumber }
			};

			var uri = agregar? Remote.Instance.ApiAddFacturacionDatos: Remote.Instance.ApiUpdateFacturacionDatos;


			Remote.Instance.RequestString("POST", uri, headers, body, (requestStatus, response, error) =>
			{
				var message = error;
				// If we have data let evaluate it otherwise just finish
				if (!string.IsNullOrEmpty(response))
				{
					try
					{
						var data = JsonConvert.DeserializeObject<AdminRfcOutput>(response);

						// An empty Error on the first Output entry means success.
						if (string.IsNullOrEmpty(data.Output[0].Error))
						{
                            var mensaje = data.Output[0].Success;
                           

							var userSession = UserSessionController.GetLocalData();

							// The success text comes from the DatosFacturacionGuardada parameter.
							// The reload's own status is ignored, and Success is reported once the
							// reload finishes.
							mensaje = ParametroController.GetParametroValor("DatosFacturacionGuardada");
							GetRemoteDataForUser(userSession.ProfileId, (RequestStatusEnum p, string message) =>
							{
								callback?.Invoke(RequestStatusEnum.Success, mensaje);

							});
						}
						else
						{
							callback?.Invoke(RequestStatusEnum.Error, data.Output[0].Error);
						}

					}
					//EVALUATE AND CATCH POSIBLE ERROR ON JSON PARSER
					catch (System.Exception exception)
					{
						requestStatus = RequestStatusEnum.Error;
						try
						{
							message = JsonConvert.DeserializeObject<string>(response);
						}
						catch (System.Exception)
						{
							System.Console.WriteLine("[JsonObject] Unkown type: {0}", response);
							System.Console.WriteLine(exception);
							message = exception.Message;
						}
						// Unlike the list method, this one calls back inside the catch, because
						// the success path reports from the reload rather than at the end.
						callback?.Invoke(requestStatus, message);
					}
				}
				else
				{
					callback?.Invoke(requestStatus, message);
				}


			});
		}


		#region PRIVATE CLASSES

		/// <summary>
		/// One Output entry of the add/update response; only Error is read, and an empty value
		/// means success.
		/// </summary>
		private class AdminRfcResponse
		{
			public string Error { get; set; }

			public string Success { get; set; }

			public string Status { get; set; }
		}


		private class AdminRfcOutput
		{
			public List<AdminRfcResponse> Output { get; set; }
		}

		/// <summary>
		/// Entry of the list response: Status is read from the first entry and BillingAddress from
		/// the second.
		/// </summary>
		private class AddressResponse
		{
			public List<RegistryKeyController> BillingAddress { get; set; }
			public string Status { get; set; }
		}

		private class AddressOutput
		{
			public List<AddressResponse> Output { get; set; }
		}

		#endregion
		#region LOCAL

		/// <summary>
		/// Logs RfcCode as the id while deleting this row.
		/// </summary>
		public void DeleteLocal()
		{
			System.Console.WriteLine("[RegistryKeyController] Deleting id{0}…", RfcCode);
			Local.Instance.Delete(this);
			System.Console.WriteLine("[RegistryKeyController] Deleted id{0}.", RfcCode);
		}

		public void SaveLocal()
		{
			System.Console.WriteLine("[RegistryKeyController] Saving id{0}…", RfcCode);
			Local.Instance.InsertOrReplace(this);
			System.Console.WriteLine("[RegistryKeyController] Saved id{0}.", RfcCode);
		}

		#endregion
	}
}
