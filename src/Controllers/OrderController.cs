/*
 * Keeps the member's order history in the local SQLite table and fills it from the server a page
 * at a time. Static counters shared by every caller track how far the loading has gone. The class
 * is also the stored row. Its plain properties are columns, while the Ignore properties hold
 * products, items, branch and payment references, which are loaded for one order only. The detail
 * of an order chains two requests, the order and then its payment references, and publishes the
 * result in OrdenDetalle before the callback runs. In demo mode each request is answered from the
 * local tables after a one-second delay.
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
    /// <summary>
    /// The member's orders: history pages kept in the local table, the detail of one order with its
    /// payment references, and the courier tracking of its shipment.
    /// </summary>
    public class OrderController
    {
        /// <summary>
        /// Invoked once per public call with its outcome; message carries the server's or the
        /// parser's text on failure and is null after a demo success.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// Page size sent as howMany; a page shorter than this also ends the loading.
        /// </summary>
        private const int cantidadCarga = 10;
        /// <summary>
        /// Orders already fetched for the current history: it is the startIndex of the next page,
        /// and 0 marks the next page as the first, which clears the table.
        /// </summary>
        private static int ordenesCargadas = 0;
        /// <summary>
        /// Total reported by the last history reply; static, so every screen sees the same value.
        /// </summary>
        private static int totalOrdenes = 0;
        /// <summary>
        /// Sort of the last history request; GetAllLocalData sorts the local list the same way so
        /// it matches the server's paging.
        /// </summary>
        private static OrdenOrderByEnum ordenActual = OrdenOrderByEnum.MasReciente;

        /// <summary>
        /// True once no further page should be asked for; set by the paging code and cleared by
        /// ReiniciarOrdenes.
        /// </summary>
        public static bool CargaCompleta { get; private set; }
        /// <summary>
        /// True when the first page, or the demo table, came back empty.
        /// </summary>
        public static bool SinOrdenes { get; private set; }
        /// <summary>
        /// Order left by the last detail request, with its products, items, branch and payment
        /// references; null after a demo lookup of an unknown id.
        /// </summary>
        public static OrderController OrdenDetalle { get; set; }

        /// <summary>
        /// Also the tie-break in GetAllLocalData's sort; SaveLocal stamps it on every item and
        /// product as their OrderId.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public DateTime Date { get; set; }
        public OrderMethodEnum OrderMethod { get; set; }
        public OrderStatusEnum Status { get; set; }
        public string StatusLongName { get; set; }
        public double TotalPrice { get; set; }
        public int TotalProducts { get; set; }
        public bool Paid { get; set; }
        public DateTime LastDayPayment { get; set; }
        public PaymentMethodEnum PaymentMethod { get; set; }
        public string PaymentCard { get; set; }
        public string PaymentCode { get; set; }
        public ShippingMethodEnum ShippingMethod { get; set; }
        public string ShippingMethodName { get; set; }
        public string ShippingCompany { get; set; }
        public string ShippingCode { get; set; }
        public string ShippingUrl { get; set; }
        public string Address { get; set; }
        public long? BranchId { get; set; }

        /// <summary>
        /// Ignore keeps this and the members below out of the order table; SaveLocal writes items
        /// and products to their own tables, and branch and payment references are filled again for
        /// each detail.
        /// </summary>
        [Ignore]
        public BranchController Branch { get; set; }
        [Ignore]
        public ReferenciaPago ReferenciaPago { get; set; }
        [Ignore]
        public List<OrderProductController> Products { get; set; }
        [Ignore]
        public List<OrderItemController> Items { get; set; }

        /// <summary>
        /// Shape of the history reply: the member's total order count and one page of orders.
        /// </summary>
        private class HistorialOrdenes
        {
            public int Total { get; set; }
            public List<OrderController> Orders { get; set; }
        }

        /// <summary>
        /// Shape of the detail reply, which wraps the order in an Order property.
        /// </summary>
        private class DetalleOrden
        {
            public OrderController Order { get; set; }
        }

        /// <summary>
        /// Shape of the tracking reply: the events of the requested guides.
        /// </summary>
        private class Rastreo
        {
            public List<OrderTrackController> Eventos { get; set; }
        }

        /// <summary>
        /// Must run before the first history page so GetRemoteDataForUser sends startIndex 0 and
        /// replaces the local orders; totalOrdenes is kept, but GetTotalOrdenes hides it until a
        /// page arrives.
        /// </summary>
        public static void ReiniciarOrdenes()
        {
            ordenesCargadas = 0;
            CargaCompleta = false;
            SinOrdenes = false;
        }

        public static int GetOrdenesCargadas()
        {
            return ordenesCargadas;
        }

        public static int GetTotalOrdenes()
        {
            // Reports 0 until a page has been loaded, so a total left over from an earlier history
            // is not shown after ReiniciarOrdenes.
            return ordenesCargadas != 0 ? totalOrdenes : 0;
        }

        /// <summary>
        /// Local orders in the order last asked of the server; ties on the date go by folio.
        /// </summary>
        public static List<OrderController> GetAllLocalData()
        {
            // The table is read whole and sorted in memory; e.g. two orders on the same date with
            // Id 7 and 9 come as 9 then 7 for MasReciente, and as 7 then 9 for MenosReciente.
            var list = Local.Instance.Table<OrderController>().ToList();
            return ordenActual == OrdenOrderByEnum.MenosReciente
                ? list.OrderBy(p => p.Date).ThenBy(p => p.Id).ToList()
                : list.OrderByDescending(p => p.Date).ThenByDescending(p => p.Id).ToList();
        }

        /// <summary>
        /// Loads the next page of the member's orders; the first page replaces the local orders.
        /// </summary>
        public static void GetRemoteDataForUser(OrdenOrderByEnum orden, Callback callback)
        {
            // Kept even in demo mode so the local list is sorted the way this request asked.
            ordenActual = orden;
            if (Remote.Instance.UseLocalDemo)
            {
                // Demo orders exist only locally (CartController.PurchaseCart).
                totalOrdenes = ordenesCargadas = Local.Instance.Table<OrderController>().Count();
                SinOrdenes = totalOrdenes == 0;
                CargaCompleta = true;
                // Demo replies go through DelayedResponse with a one-second delay in place of the
                // network request.
                Remote.Instance.DelayedResponse(() => callback?.Invoke(RequestStatusEnum.Success, null), 1000);
                return;
            }

            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            // Taken now so the reply is applied to the page that was asked for; 0 means the first
            // page.
            int startIndex = ordenesCargadas;
            var parameters = new Dictionary<string, object>
            {
                { "startIndex", startIndex },
                { "howMany", cantidadCarga },
                { "sort", orden == OrdenOrderByEnum.MenosReciente ? "asc" : "desc" }
            };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetHistorialOrden, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                if (!string.IsNullOrEmpty(response) && requestStatus == RequestStatusEnum.Success)
                {
                    try
                    {
                        var data = JsonConvert.DeserializeObject<HistorialOrdenes>(response);
                        var ordenes = data?.Orders ?? new List<OrderController>();
                        // Only the first page clears the local orders with their items, products
                        // and tracking; later pages append.
                        if (startIndex == 0)
                        {
                            DeleteAllLocalData();
                            SinOrdenes = ordenes.Count == 0;
                        }
                        // A missing total counts as 0, which makes the next check end the loading.
                        totalOrdenes = data?.Total ?? 0;
                        ordenesCargadas = startIndex + ordenes.Count;
                        // Loading ends when the count reaches the total or a page comes back
                        // short. For example, a total of 23 in pages of 10 gives counts of 10, 20
                        // and then 23, which ends it. A server that sends 4 of a claimed 30 also
                        // ends it.
                        CargaCompleta = ordenesCargadas >= totalOrdenes || ordenes.Count < cantidadCarga;
                        // Each order is written with its own items and products when the reply
                        // includes them.
                        ordenes.ForEach(item => item.SaveLocal());
                    }
                    catch (Exception e)
                    {
                        // A reply that isn't history JSON turns the call into an error with the
                        // text from MensajeError.
                        requestStatus = RequestStatusEnum.Error;
                        message = MensajeError(response, e);
                    }
                }
                // Reached on every path, after the table has been updated when parsing succeeded.
                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Loads one order with its products and then its payment references into OrdenDetalle.
        /// </summary>
        public static void GetDetalleOrdenRemote(long ordenId, Callback callback)
        {
            if (Remote.Instance.UseLocalDemo)
            {
                // Demo details come from the local tables; the stored PaymentCode fills the
                // reference object, and a null branch id looks up branch 0.
                var orden = Local.Instance.Find<OrderController>(ordenId);
                if (orden != null)
                {
                    orden.Products = OrderProductController.GetAllLocalDataForOrder(ordenId);
                    orden.Items = OrderItemController.GetAllLocalDataForOrder(ordenId);
                    orden.ReferenciaPago = new ReferenciaPago { PaynetRefCode = orden.PaymentCode };
                    orden.Branch = BranchController.GetLocalDataForId(orden.BranchId ?? 0);
                }
                // Set even when the order wasn't found, so OrdenDetalle becomes null for an
                // unknown id.
                OrdenDetalle = orden;
                Remote.Instance.DelayedResponse(() => callback?.Invoke(orden != null ? RequestStatusEnum.Success : RequestStatusEnum.Error, orden != null ? null : "Orden no disponible."), 1000);
                return;
            }

            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            var parameters = new Dictionary<string, object> { { "orderId", ordenId } };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetOrdenDetalle, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                OrderController orden = null;
                if (!string.IsNullOrEmpty(response) && requestStatus == RequestStatusEnum.Success)
                {
                    try
                    {
                        // A reply without an Order leaves orden null and is reported below as an
                        // error.
                        orden = JsonConvert.DeserializeObject<DetalleOrden>(response)?.Order;
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        message = MensajeError(response, e);
                    }
                }
                if (orden == null)
                {
                    // A successful request that yielded no order is still reported as Error, with
                    // the transport message or a fixed text.
                    callback?.Invoke(requestStatus == RequestStatusEnum.Success ? RequestStatusEnum.Error : requestStatus, message ?? "Orden no disponible.");
                    return;
                }

                // The reply may omit the id, lists and branch, so defaults are filled in here. An
                // empty list still makes SaveLocal clear the stored lines of this order.
                orden.Id = orden.Id ?? ordenId;
                orden.Products = orden.Products ?? new List<OrderProductController>();
                orden.Items = orden.Items ?? new List<OrderItemController>();
                // The branch comes from the local branch table when the reply gives only its id.
                if (orden.Branch == null && orden.BranchId.HasValue)
                {
                    orden.Branch = BranchController.GetLocalDataForId(orden.BranchId.Value);
                }
                // Saved before the payment request, so the order is stored even if that request
                // fails.
                orden.SaveLocal();
                // The callback is passed on and fires only after the payment references are in.
                GetReferenciasPago(orden, callback);
            });
        }

        /// <summary>
        /// Second step of GetDetalleOrdenRemote; OrdenDetalle is published here, not in the first
        /// step.
        /// </summary>
        private static void GetReferenciasPago(OrderController orden, Callback callback)
        {
            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            var parameters = new Dictionary<string, object> { { "orderId", orden.Id } };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetReferenciasPago, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                // Starts as an empty object so screens always get a non-null ReferenciaPago, even
                // when the reply is empty or can't be parsed.
                orden.ReferenciaPago = new ReferenciaPago();
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        orden.ReferenciaPago = JsonConvert.DeserializeObject<ReferenciaPago>(response) ?? orden.ReferenciaPago;
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        message = MensajeError(response, e);
                    }
                }
                // Published on every outcome, so a failed reference request still leaves the order
                // available.
                OrdenDetalle = orden;
                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Asks the courier's tracking of the given guides; its events replace the local ones.
        /// </summary>
        public static void GetRastreoEstafeta(List<string> guias, Callback callback)
        {
            var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
            // All guides are sent in one request.
            var parameters = new Dictionary<string, object> { { "guias", guias } };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetRastreoEstafera, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                if (!string.IsNullOrEmpty(response) && requestStatus == RequestStatusEnum.Success)
                {
                    try
                    {
                        var data = JsonConvert.DeserializeObject<Rastreo>(response);
                        // Cleared only after the reply parsed, so a malformed reply leaves the
                        // previous events; every stored event is replaced, not just those of these
                        // guides.
                        OrderTrackController.DeleteAllLocalData();
                        data?.Eventos?.ForEach(item => item.SaveLocal());
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        message = MensajeError(response, e);
                    }
                }
                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// The reference to pay at the named bank (a name of the "BancosPagoEfectivo" parameter).
        /// </summary>
        public static string GetReferenciaBanco(ReferenciaPago referencia, string banco)
        {
            // The name is matched by lowercase substring against five fixed keys, tried in order.
            // A null name, or one matching none of the keys, gives an empty string. A null
            // referencia gives null for a matched name.
            var nombre = banco?.ToLowerInvariant() ?? string.Empty;
            return nombre.Contains("hsbc") ? referencia?.DvAppHsbc
                : nombre.Contains("bancomer") ? referencia?.DvAppBancomer
                : nombre.Contains("banorte") ? referencia?.DvAppBanorte
                : nombre.Contains("santander") ? referencia?.DvAppSantander
                : nombre.Contains("banamex") ? referencia?.DvAppBanamex
                : string.Empty;
        }

        /// <summary>
        /// Builds the message for a reply that failed to parse. If the reply is itself a JSON
        /// string, that string is the server's message. Otherwise the reply is logged and the parse
        /// exception's message is returned.
        /// </summary>
        private static string MensajeError(string response, Exception e)
        {
            try
            {
                return JsonConvert.DeserializeObject<string>(response);
            }
            catch (Exception)
            {
                Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                Console.WriteLine(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Clears orders with all their child tables, tracking included; GetRemoteDataForUser calls
        /// it for the first page.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            Local.Instance.DeleteAll<OrderController>();
            Local.Instance.DeleteAll<OrderItemController>();
            Local.Instance.DeleteAll<OrderProductController>();
            OrderTrackController.DeleteAllLocalData();
        }

        /// <summary>
        /// Saves the order (a new one gets its Id here) and, when loaded, its items and products.
        /// </summary>
        public void SaveLocal()
        {
            Console.WriteLine("[OrderController] Saving id{0}…", Id);
            // Written first so Id holds the row's key before it is stamped on the child lines; a
            // null Id becomes 0 on the next line.
            Local.Instance.InsertOrReplace(this);
            long orderId = Id.GetValueOrDefault();
            // A null list means it wasn't loaded, so the stored lines stay; any list, even empty,
            // replaces them.
            if (Items != null)
            {
                OrderItemController.GetAllLocalDataForOrder(orderId).ForEach(item => item.DeleteLocal());
                Items.ForEach(item => { item.OrderId = orderId; item.SaveLocal(); });
            }
            if (Products != null)
            {
                OrderProductController.GetAllLocalDataForOrder(orderId).ForEach(item => item.DeleteLocal());
                Products.ForEach(item => { item.OrderId = orderId; item.SaveLocal(); });
            }
            Console.WriteLine("[OrderController] Saved id{0}.", Id);
        }
    }
}
