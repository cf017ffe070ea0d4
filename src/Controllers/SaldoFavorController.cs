/*
 * Fetches a member's stored-credit account from the remote API and keeps the balance, currency and
 * sales total in static properties. It also rebuilds a local SQLite table of movements, each with
 * a running balance. The requests are asynchronous: the statics and the table are filled inside
 * the response lambda, and the callback is the only sign that they are ready. GetRemoteDataForUser
 * empties the table before sending, and GetSaldoFavor resets SaldoTotal to zero before sending.
 * Both read the card number from the session and the page size through ParametroController, which
 * must be set up first.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
namespace Garrino.Mobile.Controllers
{
    public class SaldoFavorController : Models.SaldoFavor
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Holds the last balance parsed from the API; it is shared by all callers and overwritten
        /// by each balance request.
        /// </summary>
        public static double SaldoTotal { get; set; }
        /// <summary>
        /// Holds the currency code taken from the same response as SaldoTotal.
        /// </summary>
        public static String Moneda { get; set; }

        public static double TotalVentas { get; set; }
        /// <summary>
        /// These private classes mirror the JSON response. Json.NET matches property names without
        /// regard to case, and amounts arrive as strings that are parsed later with the invariant
        /// culture.
        /// </summary>
        private class DatosSado
        {
            public String CardSerialNumber { get; set; }
            public String CardNumber { get; set; }
            public TenderAccount TenderAccount { get; set; }
        }
        private class TenderAccount
        {
            public String AccountStatusCode { get; set; }
            public String TenderAccountID { get; set; }
            public Balance Balance { get; set; }
            public TenderAccountActivityList TenderAccountActivityList { get; set; }
        }
        private class Balance
        {
            public String Amount { get; set; }
            public String Currency { get; set; }
        }
        private class TenderAccountActivityList
        {
            public List<TenderAccountActivity> TenderAccountActivity { get; set; }
        }
        private class TenderAccountActivity
        {
            public String TransactionType { get; set; }
            public String TenderTranId { get; set; }
            public String LocationId { get; set; }
            public String CreateUser { get; set; }
            public String VoidFlag { get; set; }
            public String CardSwipedFlag { get; set; }
            public String BusinessDate { get; set; }
            public String ReferencedTranId { get; set; }
            public String RetailTransactionId { get; set; }
            /// <summary>
            /// This is the only typed date. Json.NET converts it during deserialization, and it
            /// sets the newest-first order of the movements.
            /// </summary>
            public DateTime ActivityDateTime { get; set; }
            public String ActivityAmount { get; set; }
            public String WorkstationId { get; set; }
            public String RequestedAmount { get; set; }
            public String RequestedCurrencyCode { get; set; }
            public String ExchangeRate { get; set; }
            public String SequenceNumber { get; set; }
            public String Comments { get; set; }
        }
        private class VentasSocio
        {
            public Double TotalSales {get;set;}
        }
        /// <summary>
        /// Returns three fixed in-memory sample rows and touches neither the database nor the
        /// network.
        /// </summary>
        public static List<SaldoFavorController> GetAllLocalDataDatos()
        {
            List<SaldoFavorController> datos = new List<SaldoFavorController>();
            datos.Add(new SaldoFavorController { Id = 1, Cargo = 11.50, Fecha = new DateTime(2020, 8, 25), Abono = 0, Saldo = 21.39, Concepto = "Compra" });
            datos.Add(new SaldoFavorController { Id = 2, Cargo = 0, Fecha = new DateTime(2020, 8, 25), Abono = 50.00, Saldo = 21.39, Concepto = "Devolución" });
            datos.Add(new SaldoFavorController { Id = 1, Cargo = 0, Fecha = new DateTime(2020, 8, 25), Abono = 39.50, Saldo = 40.1, Concepto = "Bonificación" });
            return datos;
        }
        /// <summary>
        /// These TransactionType values mark a charge and a credit; activity of any other type is
        /// dropped.
        /// </summary>
        static string cargo = "Redemption";
        static string abono = "Recharge";
        public static void GetRemoteDataForUser(Callback callback)
        {
            String ApiGetSaldoFavor = Remote.Instance.ApiGetSaldoFavor;
            Dictionary<String, String> headers = new Dictionary<String, String>() { { "Content-Type", "application/json" } };
            // An empty parameter falls back to a page size of 300. A value that is not a number
            // makes Int32.Parse throw here, before any request is sent.
            String numeroMovimientoMaximo = ParametroController.GetParametroValor("NumeroMovimientoSaldoAFavor");
            Dictionary<String, Object> parameters = new Dictionary<String, Object>()
            {
                { "cardNumber", UserSessionController.GetLocalData()?.MembershipNumber },
                { "pageSize", string.IsNullOrEmpty(numeroMovimientoMaximo)? 300 : Int32.Parse(numeroMovimientoMaximo) }
            };
            // The table is cleared before the request goes out, so it stays empty when the request
            // fails or returns nothing.
            DeleteAllLocalData();
            Remote.Instance.RequestString("POST", ApiGetSaldoFavor, headers, parameters, (requestStatus, response, error) =>
            {
                string message = error;
               
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var datosSaldo = JsonConvert.DeserializeObject<DatosSado>(response);
                        if (datosSaldo != null)
                        {
                            // Parsed with the invariant culture, as the server sends a dot decimal.
                            SaldoTotal = Double.Parse(datosSaldo.TenderAccount.Balance.Amount, CultureInfo.InvariantCulture);
                            Moneda = datosSaldo.TenderAccount.Balance.Currency;
                            // The walk starts from the current balance and moves backwards in
                            // time, so each row shows the balance right after its own movement.
                            Double saldoAnterior = SaldoTotal;
                            // Only Redemption and Recharge rows whose VoidFlag is exactly the
                            // string "false" are kept, newest first. A missing activity list
                            // throws and lands in the catch.
                            datosSaldo.TenderAccount.TenderAccountActivityList.TenderAccountActivity.Where(p => (p.TransactionType == cargo || p.TransactionType == abono) && p.VoidFlag == "false").OrderByDescending(p => p.ActivityDateTime).ToList().ForEach(transaccion =>
                            {
                                var saldoFavor = new SaldoFavorController
                                {
                                    TipoTransaccion = transaccion.TransactionType == abono ? TipoSaldoFavorEnum.Abono : TipoSaldoFavorEnum.Cargo,
                                    Fecha = transaccion.ActivityDateTime,
                                    NumeroOperacion = transaccion.TenderTranId,
                                    Abono = transaccion.TransactionType == abono ? Double.Parse(transaccion.ActivityAmount, CultureInfo.InvariantCulture) : 0,
                                    Cargo = transaccion.TransactionType == cargo ? Double.Parse(transaccion.ActivityAmount, CultureInfo.InvariantCulture) : 0,
                                    Concepto = transaccion.Comments,
                                    Saldo = saldoAnterior
                                };
                                // Undoes the movement to get the balance before it: a credit is
                                // subtracted and a charge is added. For example, with a balance of
                                // 100 and a newest Recharge of 30, that row shows 100 and the next
                                // older row starts at 70. If that row is a Redemption of 20, it
                                // shows 70 and the next starts at 90.
                                saldoAnterior = saldoAnterior + (transaccion.TransactionType == abono ? -1 * saldoFavor.Abono : saldoFavor.Cargo);
                                // Rows are saved one at a time, so an exception partway through
                                // leaves the rows already saved in the table.
                                saldoFavor.SaveLocal();
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // A body that fails to parse becomes an Error. A bare JSON string body is
                        // used as the message, and otherwise the exception text is.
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
                // Runs once per response, whether the body was empty, parsed or failed.
                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Asks for the balance only: it sends a pageSize of 0 and stores no movements. SaldoTotal
        /// is zeroed first, so it reads 0 until a successful response replaces it.
        /// </summary>
        public static void GetSaldoFavor(Callback callback)
        {
            String ApiGetSaldoFavor = Remote.Instance.ApiGetSaldoFavor;
            Dictionary<String, String> headers = new Dictionary<String, String>() { { "Content-Type", "application/json" } };
            String numeroMovimientoMaximo = ParametroController.GetParametroValor("NumeroMovimientoSaldoAFavor");
            Dictionary<String, Object> parameters = new Dictionary<String, Object>()
            {
                { "cardNumber", UserSessionController.GetLocalData()?.MembershipNumber },
                { "pageSize", 0 }
            };
            SaldoTotal = 0;
            Remote.Instance.RequestString("POST", ApiGetSaldoFavor, headers, parameters, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // Only the Balance block is read; any activity list in the response is
                        // ignored.
                        var datosSaldo = JsonConvert.DeserializeObject<DatosSado>(response);
                        if (datosSaldo != null)
                        {
                            SaldoTotal = Double.Parse(datosSaldo.TenderAccount.Balance.Amount, CultureInfo.InvariantCulture);
                            Moneda = datosSaldo.TenderAccount.Balance.Currency;
                        }
                    }
                    catch (Exception e)
                    {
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

        public static void GetVentasSocio(Callback callback)
        {
            
            Dictionary<String, String> headers = new Dictionary<String, String>() { { "Content-Type", "application/json" } };
            
            // Posts with no parameters. On success only TotalVentas changes, and an empty body
            // leaves the previous value in place.
            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetVentasSocio, headers, null, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // Expects a JSON object with a numeric TotalSales; any other shape sends
                        // the response into the error branch.
                        var ventasSocio = JsonConvert.DeserializeObject<VentasSocio>(response);
                        if (ventasSocio != null)
                        {
                            TotalVentas = ventasSocio.TotalSales;
                        }
                    }
                    catch (Exception e)
                    {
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

        public static List<SaldoFavorController> GetAllLocalData()
        {
            return Local.Instance.Table<SaldoFavorController>().ToList();
        }

        /// <summary>
        /// Loads every row first, then deletes each one individually.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var list = Local.Instance.Table<SaldoFavorController>().ToList();
            list.ForEach(item => item.DeleteLocal());
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[AddressController] Deleting id{0}…", Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[AddressController] Deleted id{0}.", Id);
        }

        public void SaveLocal()
        {
            // Saves without logging; a row with an existing Id is replaced.
            Local.Instance.InsertOrReplace(this);
        }
    }
}
