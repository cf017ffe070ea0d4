/*
 * Keeps a local cache of notifications and static state about them, filled and refreshed by remote
 * GET requests whose callbacks report a RequestStatusEnum and a message. GetNotificaciones pages
 * through the server list with a static cursor and page size. It clears the cache on a successful
 * first page and sets CargaCompleta and SinNotificaciones. ReiniciarDatos resets the cursor so the
 * next load starts again at index zero. SetNotificacionLeida and GetNotificacionDetalle both end
 * by calling GetNotificacionPendientes, which stores the unread count and raises
 * ActualizarNumeroNotificaciones. All of this state is static, so every caller shares one cursor,
 * one count and one selected detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using AndroidX.SwipeRefreshLayout.Widget;
using Couchbase.Lite;
using Garrino.Mobile.Activities;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
    ///<summary>
    ///Controlador<see cref="NotificationController"/>
    ///Este controlador contiene la informacion de
    ///la tabla "Notification".
    ///</summary>
    public class NotificationController : Notification
    {
        /// <summary>
        /// Every remote method reports through this delegate: a status plus a message that may be a
        /// server error text, a parsed value (as in GetFCM) or null.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Paging cursor: how many notifications have been fetched so far. It is sent as startIndex
        /// on the next request, and a value of zero marks a fresh load.
        /// </summary>
        private static int notificacionesCargadas = 0;
        /// <summary>
        /// Server-reported total, overwritten by each successful page and hidden by
        /// GetTotalNotificaciones until something has been loaded.
        /// </summary>
        private static int totalNotificaciones = 180;
        /// <summary>
        /// Page size, read once from the CantidadCargaNotificaciones parameter when the type is
        /// first initialised, with 30 used when that value is null or empty; later changes to the
        /// parameter are not seen.
        /// </summary>
        private static int cantidadCarga = string.IsNullOrEmpty(ParametroController.GetParametroValor("CantidadCargaNotificaciones")) ? 30 : Int32.Parse(ParametroController.GetParametroValor("CantidadCargaNotificaciones"));
        /// <summary>
        /// Set once paging reaches the end; only ReiniciarDatos clears it.
        /// </summary>
        public static bool CargaCompleta
        {

            get; set;

        }
        /// <summary>
        /// True when the very first page of a load came back empty; ReiniciarDatos clears it.
        /// </summary>
        public static bool SinNotificaciones
        {
            get; set;
        }

        /// <summary>
        /// Unread count from the last successful GetNotificacionPendientes response.
        /// </summary>
        public static int NotificacionesNoLeidas
        {
            get; set;
        }

        public static long NotificacionDetalleId { get; set; }
        public static byte TabInicioNotificacion { get; set; }
        public static string UrlNotificacionInformacion { get; set; }
        /// <summary>
        /// Filled by GetNotificacionDetalle; it keeps its previous value when a response carries no
        /// notification.
        /// </summary>
        public static NotificationController NotificacionDetalle { get; set; }

        public TipoNotificacionEnum TipoNotificacionId { get; set; }

        /// <summary>
        /// Reads the whole cached table, newest FechaCreacion first.
        /// </summary>
        public static List<NotificationController> GetAllLocalData()
        {
            return Local.Instance.Table<NotificationController>().OrderByDescending(p => p.FechaCreacion).ToList();
        }

        /// <summary>
        /// Returns null instead of throwing when the lookup fails for any reason, such as an id
        /// that is not cached.
        /// </summary>
        public static NotificationController GetLocalDataForId(long id)
        {
            try
            {
                return Local.Instance.Get<NotificationController>(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Rejects non-positive ids with a Warning. Only the demo branch does any work; otherwise
        /// the caller gets Error with a not-implemented message.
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
                // Eight sample records: ids 1 to 4 are unread and ids 5 to 8 have Leida set, so
                // both states appear in the list. Their dates are relative to today.
                var notifications = new List<NotificationController>();

                notifications.Add(new NotificationController
                {
                    NotificacionId = 1,
                    TipoNotificacionId = TipoNotificacionEnum.Informacion,
                    Mensaje = "Descubre la nueva temporada Otoño Invierno 2020",
                    Titulo = "¡Nueva temporada!",
                    FechaCreacion = DateTime.Today.AddDays(-3),
                });
        
                notifications.Add(new NotificationController
                {
                    NotificacionId = 2,
                    TipoNotificacionId = TipoNotificacionEnum.URL,
                    OrdenId = 1238045,
                    Mensaje = "Tu pedido 1238045 ha sido recolectado por la paquetería",
                    Titulo = "¡Tu pedido está en camino!",
                    FechaCreacion = DateTime.Today.AddDays(-5)
                });
        
                notifications.Add(new NotificationController
                {
                    NotificacionId = 3,
                    TipoNotificacionId = TipoNotificacionEnum.OrdenEstatus,
                    Mensaje = "Comienzan las rebajas. ¡No te pierdas los super descuentos que tenemos para ti!",
                    Titulo = "¡Rebajas de verano!",
                    URL = "https://beta.shop.example/",
                    FechaCreacion = DateTime.Today.AddDays(-7)
                });
                
                notifications.Add(new NotificationController
                {
                    NotificacionId = 4,
                    TipoNotificacionId = TipoNotificacionEnum.Informacion,
                    Mensaje = "¿Zapatos para el trabajo? ¿Tenis para salir a correr?",
                    Titulo = "¡Regala a papá!",
                    FechaCreacion = DateTime.Today.AddDays(-9)
                });

                notifications.Add(new NotificationController
                {
                    NotificacionId = 5,
                    TipoNotificacionId = TipoNotificacionEnum.Informacion,
                    Leida = true,
                    Mensaje = "Descubre la nueva temporada Otoño Invierno 2020",
                    Titulo = "¡Nueva temporada!",
                    FechaCreacion = DateTime.Today.AddDays(-3),
                });
        
                notifications.Add(new NotificationController
                {
                    NotificacionId = 6,
                    TipoNotificacionId = TipoNotificacionEnum.URL,
                    Leida = true,
                    OrdenId = 1238045,
                    Mensaje = "Tu pedido 1238045 ha sido recolectado por la paquetería",
                    Titulo = "¡Tu pedido está en camino!",
                    FechaCreacion = DateTime.Today.AddDays(-5)
                });
        
                notifications.Add(new NotificationController
                {
                    NotificacionId = 7,
                    TipoNotificacionId = TipoNotificacionEnum.OrdenEstatus,
                    Leida = true,
                    Mensaje = "Comienzan las rebajas. ¡No te pierdas los super descuentos que tenemos para ti!",
                    Titulo = "¡Rebajas de verano!",
                    URL = "https://beta.shop.example/",
                    FechaCreacion = DateTime.Today.AddDays(-7)
                });
                
                notifications.Add(new NotificationController
                {
                    NotificacionId = 8,
                    TipoNotificacionId = TipoNotificacionEnum.OrdenEstatus,
                    Leida = true,
                    Mensaje = "¿Zapatos para el trabajo? ¿Tenis para salir a correr?",
                    Titulo = "¡Regala a papá!",
                    FechaCreacion = DateTime.Today.AddDays(-9)
                });

                // Records go to the cache first, and success is then reported through
                // DelayedResponse with 1000, so the callback runs after the data can be read
                // locally.
                notifications.ForEach(item => item.SaveLocal());
                Remote.Instance.DelayedResponse(() => callback?.Invoke(RequestStatusEnum.Success, null), 1000);
                return;
            }

            callback?.Invoke(RequestStatusEnum.Error, "Método no implementado.");
        }

        /// <summary>
        /// Marks a notification as read with a GET to ApiLeerNotificacion, with the id appended and
        /// no body. The request status is passed on unchanged unless the refresh step throws.
        /// </summary>
        public static void SetNotificacionLeida(long notificacionId, Callback callback)
        {
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var uri = Remote.Instance.ApiLeerNotificacion + notificacionId.ToString();

            Remote.Instance.RequestString("GET", uri, headers, null, (requestStatus, response, error) =>
            {
                var message = error;
                // If we have data let evaluate it otherwise just finish
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // Any non-empty response, whatever its status, triggers a refresh of the
                        // unread count; the empty callback discards that refresh's own result.
                        GetNotificacionPendientes((p, x) => { });
                    }
                    //EVALUATE AND CATCH POSIBLE ERROR ON JSON PARSER
                    catch (System.Exception exception)
                    {
                        // Fallback: the body may be a JSON string holding an error text, which
                        // then becomes the message. If it is not, the exception text is used and
                        // both are logged.
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (System.Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(exception);
                            message = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Fetches one notification by id. Only a Success response is parsed, as a wrapper whose
        /// Notificacion field becomes NotificacionDetalle, and the unread count is then refreshed.
        /// </summary>
        public static void GetNotificacionDetalle(long notificacionId, Callback callback) 
        {
            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var uri = Remote.Instance.ApiGetDetalleNotifiacacion + notificacionId.ToString();

            Remote.Instance.RequestString("GET", uri, headers, null, (requestStatus, response, error) =>
            {
                var message = error;
                // If we have data let evaluate it otherwise just finish
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            NotificacionModelo data = JsonConvert.DeserializeObject<NotificacionModelo>(
                            response);
                            if (data != null && data.Notificacion != null) 
                            {
                                NotificacionDetalle = data.Notificacion;
                            }

                            GetNotificacionPendientes((p, x) => { });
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
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(exception);
                            message = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Shape of the detail response: the notification sits under a Notificacion property.
        /// </summary>
        private class NotificacionModelo { 
            public NotificationController Notificacion { get; set; }
        }

        /// <summary>
        /// Needs a local user session; without one it reports Error and sends nothing. The
        /// membership number goes in the query string.
        /// </summary>
        public static void GetNotificacionPendientes(Callback callback)
        {
            var userSessionController = UserSessionController.GetLocalData();
            if (userSessionController == null)
            {
                callback?.Invoke(RequestStatusEnum.Error, "Datos no válidos.");
                return;
            }

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var uri = Remote.Instance.ApiGetNotificacionesPendientes + "?NoMembresia=" + userSessionController.MembershipNumber;

            Remote.Instance.RequestString("GET", uri, headers, null, (requestStatus, response, error) =>
            {
                var message = error;
                // If we have data let evaluate it otherwise just finish
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            NotificacionesSinLeer data = JsonConvert.DeserializeObject<NotificacionesSinLeer>(response);
                            if (data != null) 
                            {
                                    // The count is stored before the event fires, so handlers that
                                    // read NotificacionesNoLeidas see the new value. The event is
                                    // raised with a null sender and null args.
                                    NotificacionesNoLeidas = data.Total;
                                    ActualizarNumeroNotificaciones?.Invoke(null, null);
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
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(exception);
                            message = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        private class NotificacionesSinLeer
        {
            public int Total { get; set; }
        }

        /// <summary>
        /// Page response: Total feeds totalNotificaciones and Notificaciones holds the page; the
        /// index fields are not read here.
        /// </summary>
        private class NotificacionLista {
            
            public int Total { get; set; }
            public int StartIndex { get; set; }
            public int NextIndex { get; set; }
            public int HowMany { get; set; }
            public List<NotificationController> Notificaciones { get; set; }
        }

        /// <summary>
        /// Fetches the next page of cantidadCarga items starting at notificacionesCargadas and
        /// caches it. Call ReiniciarDatos first for a fresh list; each later call then moves
        /// forward one page.
        /// </summary>
        public static void GetNotificaciones(Callback callback)
        {
            var userSessionController = UserSessionController.GetLocalData();
            if (userSessionController == null)
            {
                callback?.Invoke(RequestStatusEnum.Error, "Datos no válidos.");
                return;
            }

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var uri = Remote.Instance.ApiGetNotifiacacion + "?NoMembresia=" + userSessionController.MembershipNumber + "&startIndex=" + notificacionesCargadas.ToString() + "&howMany=" + cantidadCarga.ToString();

            Remote.Instance.RequestString("GET", uri, headers, null, (requestStatus, response, error) =>
            {
                var message = error;
                // A request from index zero is a fresh load, so the cache is cleared before its
                // page is saved; a failed request keeps the cache.
                if (notificacionesCargadas==0 && requestStatus == RequestStatusEnum.Success && !string.IsNullOrEmpty(response)) {
                    DeleteAllLocalData();
                }
                // If we have data let evaluate it otherwise just finish
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success) { 
                            var data = JsonConvert.DeserializeObject<NotificacionLista>(
                            response);

                            totalNotificaciones = data.Total;

                            // Only an empty first page means the user has no notifications; an
                            // empty later page just ends paging.
                            if (notificacionesCargadas == 0 && data.Notificaciones.Count == 0) {
                                SinNotificaciones = true;
                            }

                            // Example with page size 30 and Total 45: the first call (startIndex
                            // 0) gets 30 items, so the cursor is 30 and neither test holds. The
                            // second call (startIndex 30) gets 15, the cursor reaches 45 >= 45,
                            // and CargaCompleta is set.
                            notificacionesCargadas += data.Notificaciones.Count;
                            // Either test alone ends paging: reaching Total, or a page shorter
                            // than cantidadCarga.
                            if (notificacionesCargadas >= totalNotificaciones || data.Notificaciones.Count < cantidadCarga){
                                CargaCompleta = true;
                            }
                            if (data != null)
                            {
                                data.Notificaciones.ForEach(notificacion => notificacion.SaveLocal());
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
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(exception);
                            message = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Resets the paging cursor and flags for a fresh load. It leaves the cache and
        /// totalNotificaciones untouched; the next successful first page clears the cache, and
        /// GetTotalNotificaciones hides the old total until then.
        /// </summary>
        public static void ReiniciarDatos()
        {
            notificacionesCargadas = 0;
            CargaCompleta = false;
            SinNotificaciones = false;
        }

        /// <summary>
        /// Copies the rows into a list first, so each delete runs over that list rather than over
        /// the live table query.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var data = Local.Instance.Table<NotificationController>().ToList();
            data.ForEach(item => item.DeleteLocal());
        }

        public static int GetNotificacionesCargadas()
        {
            return notificacionesCargadas;
        }
        /// <summary>
        /// Reports 0 until at least one notification has been loaded, so a total left over from an
        /// earlier load is not shown after ReiniciarDatos.
        /// </summary>
        public static int GetTotalNotificaciones()
        {
            if (notificacionesCargadas != 0)
            {
                return totalNotificaciones;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Raised after each unread-count update from GetNotificacionPendientes.
        /// </summary>
        public static event EventHandler ActualizarNumeroNotificaciones;

        /// <summary>
        /// Reads the FCM value for the session's membership from the /fcm sub-path of the
        /// notifications endpoint and passes it to the callback as the message. The message is null
        /// when the body parses to null or has no FCM field.
        /// </summary>
        public static void GetFCM(Callback callback)
        {
            var userSessionController = UserSessionController.GetLocalData();
            if (userSessionController == null)
            {
                callback?.Invoke(RequestStatusEnum.Error, "Datos no válidos.");
                return;
            }

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var uri = Remote.Instance.ApiGetNotifiacacion + "/fcm?NoMembresia=" + userSessionController.MembershipNumber;

            Remote.Instance.RequestString("GET", uri, headers, null, (requestStatus, response, error) =>
            {
                var message = error;
                // If we have data let evaluate it otherwise just finish
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            Fcm fcm = JsonConvert.DeserializeObject<Fcm>(response);
                            message = fcm?.FCM;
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
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(exception);
                            message = exception.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Only FCM is read from this response.
        /// </summary>
        private class Fcm {
            public long SesionId { get; set; }
            public long UsuarioId { get; set; }
            public string Token { get; set; }
            public string NoMembresia { get; set; }
            public string FCM { get; set; }
        }


        #region LOCAL

        /// <summary>
        /// Removes this row from the cache, logging NotificacionId before and after.
        /// </summary>
        public void DeleteLocal()
        {
            System.Console.WriteLine("[NotificationController] Deleting id{0}…", NotificacionId);
            Local.Instance.Delete(this);
            System.Console.WriteLine("[NotificationController] Deleted id{0}.", NotificacionId);
        }

        /// <summary>
        /// Used by both the demo seed and the paging load to write a row to the cache.
        /// </summary>
        public void SaveLocal()
        {
            System.Console.WriteLine("[NotificationController] Saving id{0}…", NotificacionId);
            Local.Instance.InsertOrReplace(this);
            System.Console.WriteLine("[NotificationController] Saved id{0}.", NotificacionId);
        }

        #endregion
    }
}
