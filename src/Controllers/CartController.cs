/*
 * Keeps one shopping cart as a SQLite row with its product rows and keeps it in step with a remote
 * cart. Remote methods post JSON through Remote.Instance.RequestString, read the returned order
 * into the private reply types, and Setcarrito replaces the local cart with that copy. The static
 * lists Cupones and ProductoAgotado carry coupon codes and unavailable lines between calls, so
 * GetProductosDisponibles has to fill ProductoAgotado before RemoveProductoAgotado can use it.
 * Bulk work (first-purchase additions, store change, removing unavailable lines) sends one request
 * per line, counts the replies in the shared closure and calls the caller back once, after the
 * last reply. When a reply fails to parse, the status becomes Error and the message is the body
 * read as a JSON string or, failing that, the exception text.
 */
using Garrino.Mobile.Data;
using Garrino.Mobile.Entidades;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Garrino.Mobile.Controllers
{
    /// <summary>
    /// Each instance is one SQLite row for the cart, while the static members carry the remote
    /// operations and the state they share. Members marked [Ignore] are left out of the table
    /// mapping.
    /// </summary>
    public class CartController
    {
        /// <summary>
        /// Emptied at the start of GetCupones, so it reads empty until that reply arrives and stays
        /// empty if the reply fails.
        /// </summary>
        [Ignore]
        public static List<string> Cupones { get; set; }
        /// <summary>
        /// Replaced by GetProductosDisponibles. EliminarProductoRemote drops an entry once its line
        /// has been removed remotely, and RemoveProductoAgotado reads the list to decide which
        /// lines to delete.
        /// </summary>
        [Ignore]
        public static List<ProductoAgotado> ProductoAgotado { get; set; }

        /// <summary>
        /// sqlite-net gives a null Id an auto-increment value on insert, but Setcarrito sets it to
        /// the remote order id, so a synced cart's row key is the server order id.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public double Credit { get; set; }
        public double ShipmentPrice { get; set; }
        public double ShipmentInsurancePrice { get; set; }
        /// <summary>
        /// Comes from the order's PriceInfo.Amount. GetCostoEnvio later swaps the shipping and
        /// insurance amounts inside it without re-reading the order.
        /// </summary>
        public double TotalPrice { get; set; }
        public double SubtotalPrice { get; set; }
        public double TotalDiscount { get; set; }

        /// <summary>
        /// Sums the line quantities. For example, lines with quantities 2 and 3 give 5. Reading it
        /// triggers the lazy load of Productos, and no lines gives 0.
        /// </summary>
        public long TotalProducts 
        {
            get
            {
                if (Productos == null)
                    return 0;



                return Productos.ConvertAll(item => item.Quantity).Sum();
            }
        }


        
        /// <summary>
        /// Loaded on first read from the product rows stored for this cart's Id, or for 0 when Id
        /// is null, and cached afterwards. Setting it replaces the cache, which SaveLocal then
        /// writes under this cart's Id.
        /// </summary>
        [Ignore]
        public List<CartProductController> Productos
        {
            get
            {
                // Only a null cache triggers a reload, so a list that was loaded once is reused
                // until something assigns a new one.
                if (products == null)
                    products = CartProductController.GetAllLocalDataForCart(Id.GetValueOrDefault());

                return products;
            }
            set => products = value;
        }

        /// <summary>
        /// AddProduct writes this field directly to reload the lines after changing a stored
        /// quantity.
        /// </summary>
        private List<CartProductController> products = null;

        public CartController()
        {
        }

        /// <summary>
        /// These private types match the JSON shapes of the remote replies. Newtonsoft matches
        /// property names without regard to case, so camelCase keys such as "order" or
        /// "commerceItems" fill these PascalCase properties.
        /// </summary>
        private class CarritoOrder
        {
            public Order Order { get; set; }
        }

        private class Order
        {
            public long Id { get; set; }
            /// <summary>
            /// Setcarrito turns each entry into a local cart line.
            /// </summary>
            public List<CommerceItems> CommerceItems { get; set; }
            public OrdenPriceInfo PriceInfo { get; set; }
            public int TotalCommerceItemCount { get; set; }
            public string TotalCommerceItemCountWithFraction { get; set; }
        }

        private class CommerceItems
        {
            public string Id { get; set; }
            public string ProductDisplayName { get; set; }
            public long ProductId { get; set; }
            public int Quantity { get; set; }
            public string CatalogRefId { get; set; }
            /// <summary>
            /// Amount becomes the line's TotalPrice. An item that arrives without a price object
            /// makes Setcarrito throw, and the caller's catch turns that into an Error.
            /// </summary>
            public PriceInfo PriceInfo { get; set; }
        }

        private class PriceInfo
        {
            public string CurrencyCode { get; set; }
            public double Amount { get; set; }
        }

        /// <summary>
        /// Setcarrito reads Amount, RawSubtotal, DiscountAmount and PositiveBalanceConsumed. The
        /// other fields are kept only as part of the reply shape.
        /// </summary>
        private class OrdenPriceInfo
        {
            public double Total { get; set; }
            public string CurrencyCode { get; set; }
            public double DiscountAmount { get; set; }
            public double InsuranceCost { get; set; }
            public double PositiveBalanceConsumed { get; set; }
            public double Amount { get; set; }
            public double Shipping { get; set; }
            public double Roundup { get; set; }
            public double Tax { get; set; }
            public double RawSubtotal { get; set; }
        }

        private class CuponStatus
        {
            public string Status { get; set; }
        }

        /// <summary>
        /// GetCostoEnvio reads only ShippingCharges and ShippingInsurance from Summary.
        /// </summary>
        private class CostoEnvioResponse
        {
            public CostoEnvio Summary { get; set; }
        }

        private class CostoEnvio
        {
            public double Total { get; set; }
            public double TotalToPay { get; set; }
            public double PositiveBalance { get; set; }
            public double Subtotal { get; set; }
            public double Discount { get; set; }
            public double RoundUp { get; set; }
            public double ShippingCharges { get; set; }
            public double ShippingInsurance { get; set; }
        }


        /// <summary>
        /// The codes are copied one by one into the static Cupones list.
        /// </summary>
        private class CuponesRespuesta
        {
            public List<string> CouponCodes { get; set; }
        }


        /// <summary>
        /// When present, Unavailable becomes the static ProductoAgotado list.
        /// </summary>
        private class ProductoAgotadoRespuesta
        {
            public List<ProductoAgotado> Unavailable { get; set; }
        }

        #region Métodos de Carrito

        /// <summary>
        /// The message is not always error text. Depending on the caller it can be the raw
        /// response, a fixed notice, or the count of successful additions.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Same as Callback, and it also passes the store that was read (or an empty one).
        /// </summary>
        public delegate void CallbackCommunityStore(RequestStatusEnum requestStatus, string message, CommunityStore communityStore);

        /// <summary>
        /// ToList loads every cart row before any delete runs. Each DeleteLocal also deletes that
        /// cart's product rows.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var data = Local.Instance.Table<CartController>().ToList();
            data.ForEach(item =>
            {
                item.DeleteLocal();
            });
        }

        /// <summary>
        /// Filters on the cart's Id and returns null when no row matches.
        /// </summary>
        public static CartController GetLocalDataForBranchId(long branchId)
        {
            return Local.Instance.Table<CartController>().Where(item => item.Id == branchId).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first cart row, or null. Setcarrito deletes the row this returns before it
        /// saves a new one.
        /// </summary>
        public static CartController GetLocalData()
        {
            return Local.Instance.Table<CartController>().FirstOrDefault();
        }


        /// <summary>
        /// Posts with no body and stores the returned order locally through Setcarrito. Then it
        /// either loads the balance and coupons (cargarDatosCompletos), adds the first-purchase
        /// products (primeraCompra), or hands back the raw response as the message.
        /// </summary>
        public static void GetCarritoRemote(bool cargarDatosCompletos, bool primeraCompra, Callback callback)
        {
            string url = Remote.Instance.ApiGetCarrito;
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };

            Remote.Instance.RequestString("POST", url, headers, null, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        CarritoOrder carrito = JsonConvert.DeserializeObject<CarritoOrder>(response);
                        // Runs before any follow-up step, so the local cart is already replaced
                        // even when the balance, coupon or first-purchase steps fail later.
                        Setcarrito(carrito);

                        if (cargarDatosCompletos)
                        {
                            // Gets the balance first and then the coupons. On the coupon path the
                            // caller receives the coupon request's status and message; otherwise
                            // it receives the balance's.
                            SaldoFavorController.GetSaldoFavor((estatusSaldo, mensajeSaldo) =>
                            {
                                if (requestStatus == RequestStatusEnum.Success)
                                {
                                    GetCupones((estatusCupones, mensajeCupones) =>
                                    {
                                        callback?.Invoke(estatusCupones, mensajeCupones);
                                    });
                                }
                                else
                                {
                                    callback?.Invoke(estatusSaldo, mensajeSaldo);
                                }
                            });
                        }
                        else
                        {
                            if (primeraCompra)
                            {
                                // An Error from the additions keeps the cart request's status but
                                // replaces the message with a fixed notice. Warning and Success
                                // both pass the cart request's status and error text through.
                                AgregarProductosPrimeraCompra((requestStatusAgregar, messageAgregar) =>
                                {
                                    if (requestStatusAgregar == RequestStatusEnum.Error)
                                    {
                                        callback?.Invoke(requestStatus, "Algunos productos no se pudieron agregar al carrito.");
                                        return;
                                    }

                                    callback?.Invoke(requestStatus, message);
                                });
                            }
                            else
                            {
                                // On this path the message is the whole response body rather than
                                // error text.
                                callback?.Invoke(requestStatus, response);
                            }

                        }

                        
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            // Handles bodies that are a bare JSON string. For example, a body of
                            // "\"Not found\"" gives the message Not found. Any other body falls
                            // through to the exception message.
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
                    // An empty body keeps the reported status, with the transport error text as
                    // the message.
                    callback?.Invoke(requestStatus, message);
                }
            });
    }

        /// <summary>
        /// Deletes the current cart and its lines, then saves a fresh cart built from the order. A
        /// null order leaves no local cart at all, because nothing is saved in that case.
        /// </summary>
        private static void Setcarrito(CarritoOrder carrito)
        {
            CartController cart = CartController.GetLocalData();

            if (cart != null)
                cart.DeleteLocal();

            cart = new CartController();
            // Giving the new cart an empty list stops Productos from lazy-loading rows for Id 0
            // before the order's lines are added.
            cart.Productos = new List<CartProductController>();

            if (carrito != null)
            {
                // SaveLocal uses InsertOrReplace, so the row is keyed by the server order id.
                cart.Id = carrito.Order.Id;

                if (carrito.Order.PriceInfo != null)
                {
                    cart.TotalPrice = carrito.Order.PriceInfo.Amount;
                    cart.SubtotalPrice = carrito.Order.PriceInfo.RawSubtotal;
                    cart.TotalDiscount = carrito.Order.PriceInfo.DiscountAmount;
                    cart.Credit = carrito.Order.PriceInfo.PositiveBalanceConsumed;
                }

                // CatalogRefId becomes the Sku, and the item's Id becomes CommerceItemId. The
                // update and delete requests later use CommerceItemId to name the line.
                if (carrito.Order.CommerceItems != null)
                {
                    carrito.Order.CommerceItems.ForEach(item =>
                    {
                        CartProductController producto = new CartProductController()
                        {
                            ProductId = item.ProductId,
                            Quantity = item.Quantity,
                            Sku = item.CatalogRefId,
                            TotalPrice = item.PriceInfo.Amount,
                            CommerceItemId = item.Id
                        };

                        producto.Size = producto.Talla; //Migración

                        cart.Productos.Add(producto);
                    });
                }

                // Saves the cart row and then every line under this Id. The whole save is skipped
                // when the order was null.
                cart.SaveLocal();

                
            }
        }

        private class ProductoPrimeraCompraRespuesta
        {
            public List<ProductoPrimeraCompra> Payload { get; set; }
        }

        /// <summary>
        /// Acts only while the session says the first purchase has not been made. It adds each
        /// configured first-purchase product missing from the cart, quantity 1, through the add
        /// endpoint, and calls back once, after every reply is in.
        /// </summary>
        public static void AgregarProductosPrimeraCompra(Callback callback)
        {
            UserSessionController session = UserSessionController.GetLocalData();

            if (!session.PrimeraCompraRealizada)
            {
                List<ProductoPrimeraCompra> productosPrimeraCompra = GetProductosPrimeraCompra();
                CartController cart = GetLocalData();

                // A product counts as already present when ProductId and SKU both match. For
                // example, with configured (10,"A") and (11,"B") and a cart that holds (10,"A"),
                // only (11,"B") is added. A missing local cart throws here.
                List<ProductoPrimeraCompra> productosAAgregar = cart.Productos == null ? productosPrimeraCompra : productosPrimeraCompra
                                                                .Where(p => !cart.Productos.Any(p2 => p2.ProductId == p.ProductoId && p2.Sku == p.SKU))
                                                                .ToList();

                


                // The closures share these counters: agregado counts replies and confirmado counts
                // successes. Only the reply that brings agregado up to total invokes the callback.
                int total = productosAAgregar.Count;

                int agregado = 0;
                int confirmado = 0;

                if (total > 0)
                {
                    productosAAgregar.ForEach(producto =>
                    {
                        CartProductController newItem = new CartProductController()
                        {
                            ProductId = producto.ProductoId,
                            Quantity = 1,
                            Sku = producto.SKU,
                        };


                        AgregarEditarProductoRemote(newItem, true, (requestStatusAgregar, messageAgregar) =>
                        {
                            agregado++;

                            if (requestStatusAgregar == RequestStatusEnum.Success)
                            {
                                confirmado++;
                            }

                            if (total == agregado)
                            {
                                if (confirmado == total)
                                {
                                    // When all succeed, the last reply's status and message are
                                    // passed on. Otherwise the message is the success count; for
                                    // example, 2 of 3 gives Error with "2".
                                    callback?.Invoke(requestStatusAgregar, messageAgregar);
                                }
                                else
                                {
                                    callback?.Invoke(RequestStatusEnum.Error, confirmado.ToString());
                                }
                            }
                        });
                    });
                }
                else
                {
                    // Nothing is left to add, so no request is sent.
                    callback?.Invoke(RequestStatusEnum.Warning, "Todos los productos han sido agregados.");
                }
            }
            else
            {
                callback?.Invoke(RequestStatusEnum.Warning, "No es la primera compra del usuario.");
            }
        }

        /// <summary>
        /// For a new line (nuevo) the request carries that product's fields and the current branch
        /// as locationId. An update instead sends a map from commerce item id to quantity covering
        /// every cart line. Either reply is stored as the new local cart.
        /// </summary>
        public static void AgregarEditarProductoRemote(CartProductController producto, bool nuevo, Callback callback)
        {
            string url = nuevo ? Remote.Instance.ApiAddCarrito : Remote.Instance.ApiUpdateCarrito;
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (nuevo)
            {
                data = new Dictionary<string, object>()
                {
                    { "productId", producto.ProductId },
                    { "quantity", producto.Quantity },
                    { "catalogRefIds", producto.Sku },
                    { "locationId", UserSessionController.GetLocalData().CurrentBranchId}
                };
            }
            else
            {
                // The edited line goes first with its new quantity, and the loop skips its id so
                // the key is not added twice. For example, editing A to 5 in a cart with A:2 and
                // B:1 sends {A:5, B:"1"}.
                List<CartProductController> productos = GetLocalData().Productos;
                data = new Dictionary<string, object>()
                {
                    { producto.CommerceItemId, producto.Quantity },
                };
                productos.ForEach(p =>
                {
                    // The other lines are sent with their quantity as a string, while the edited
                    // line keeps its numeric type.
                    if (p.CommerceItemId != producto.CommerceItemId)
                        data.Add(p.CommerceItemId, p.Quantity.ToString());
                });
            }


            Remote.Instance.RequestString("POST", url, headers, data, (requestStatus, response, error) =>
            {
                string message = error;

                // Any non-empty body is read as an order and replaces the local cart. On success
                // the message stays the transport error text.
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        CarritoOrder carrito = JsonConvert.DeserializeObject<CarritoOrder>(response);
                        Setcarrito(carrito);
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Sends the one commerce item id inside a removalCommerceIds array. The order in the reply
        /// becomes the local cart.
        /// </summary>
        public static void EliminarProductoRemote(string id, Callback callback)
        {
            string url = Remote.Instance.ApiDeleteCarrito;
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Dictionary<string, object> data = new Dictionary<string, object>();
            data = new Dictionary<string, object>() { { "removalCommerceIds", new string[] { id } } };


            Remote.Instance.RequestString("POST", url, headers, data, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // The matching unavailable entry is dropped before the body is parsed, so
                        // it is gone even when the parse then fails and the call reports Error.
                        if (ProductoAgotado != null && ProductoAgotado.Count > 0)
                        {
                            var agotado = ProductoAgotado.Where(p => p.CommerceItemId == id).FirstOrDefault();
                            if (agotado != null)
                            {
                                ProductoAgotado.Remove(agotado);
                            }
                        }

                        CarritoOrder carrito = JsonConvert.DeserializeObject<CarritoOrder>(response);
                        Setcarrito(carrito);
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Posts the coupon code with repriceOrder set. Any transport error text ends the call with
        /// Error, whatever status was reported. On Success the body is read as the repriced order
        /// and replaces the local cart, so the stored totals and discount reflect the coupon.
        /// </summary>
        public static void AgregarCupon(string cupon, Callback callback)
        {
            string url = Remote.Instance.ApiAddCodigoDescuento;
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Dictionary<string, object> data = new Dictionary<string, object>();
            data = new Dictionary<string, object>()
            {
                { "couponClaimCode", cupon },
                { "repriceOrder", true }
            };


            Remote.Instance.RequestString("POST", url, headers, data, (requestStatus, response, error) =>
            {
                string message = error;

                // This early return happens before the body is read, so an error reply never
                // touches the local cart.
                if (!string.IsNullOrEmpty(error))
                {
                    requestStatus = RequestStatusEnum.Error;
                    callback?.Invoke(requestStatus, message);
                    return;
                }

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var estatus = JsonConvert.DeserializeObject<CuponStatus>(response);
                        

                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            CarritoOrder carrito = JsonConvert.DeserializeObject<CarritoOrder>(response);
                            Setcarrito(carrito);
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Uses the same body as AgregarCupon but without the early error return. A non-empty body
        /// with a Success status reprices the local cart from the returned order.
        /// </summary>
        public static void EliminarCupon(string cupon, Callback callback)
        {
            string url = Remote.Instance.ApiDeleteCupon;
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Dictionary<string, object> data = new Dictionary<string, object>();
            data = new Dictionary<string, object>()
            {
                { "couponClaimCode", cupon },
                { "repriceOrder", true }
            };


            Remote.Instance.RequestString("POST", url, headers, data, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var estatus = JsonConvert.DeserializeObject<CuponStatus>(response);


                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            // UPDATE THE PRICES
                            CarritoOrder carrito = JsonConvert.DeserializeObject<CarritoOrder>(response);
                            Setcarrito(carrito);
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// The callback always receives a CommunityStore object. It is the parsed store only when
        /// the status is Success and the parse gives a non-null value; otherwise it is the empty
        /// instance created here.
        /// </summary>
        public static void GetCommunityStoreInformationRemote(string storeId, CallbackCommunityStore callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            CommunityStore communityStore = new CommunityStore();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters = new Dictionary<string, object>()
            {
                { "storeId", storeId }
            };


            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetStoreInfo, headers, parameters, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            var store = JsonConvert.DeserializeObject<CommunityStore>(response);
                            if (store != null)
                                communityStore = store;
                        }

                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(e);
                            message = e.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message, communityStore);
            });
        }

        /// <summary>
        /// Fills Cupones only from a Success reply whose CouponCodes is non-null. Because the list
        /// was emptied first, a failure leaves it empty rather than holding the previous codes.
        /// </summary>
        public static void GetCupones(Callback callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Cupones = new List<string>();

            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetCupon, headers, null, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            var respuesta = JsonConvert.DeserializeObject<CuponesRespuesta>(response);
                            if (respuesta != null && respuesta.CouponCodes != null)
                            {
                                respuesta.CouponCodes.ForEach(cupon =>
                                {
                                    Cupones.Add(cupon);
                                });

                            }
                        }

                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Asks for the shipping and insurance cost of the chosen carrier, address and selected
        /// items. The reply's amounts replace the old ones both in the cart's fields and inside
        /// TotalPrice.
        /// </summary>
        public static void GetCostoEnvio(string paqueteriaId, string addressId, bool seguro, string locationProducts, Callback callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters = new Dictionary<string, object>()
            {
                { "shippingCarrierId", paqueteriaId },
                { "shippingAddressId", addressId },
                { "isOptedForInsurance", seguro },
                { "selectedItems", locationProducts }
            };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiCalcularSeguroEnvio, headers, parameters, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        CostoEnvioResponse cResponse = JsonConvert.DeserializeObject<CostoEnvioResponse>(response);

                        if (cResponse != null && cResponse.Summary != null)
                        {
                            // With no local cart this throws inside the try, so the call reports
                            // Error.
                            CartController cart = GetLocalData();
                            // Removing the old amounts before adding the new ones stops repeated
                            // quotes from stacking. For example, 500 with shipping 100 and
                            // insurance 20, requoted at 80 and 0, becomes 380 and then 460.
                            cart.TotalPrice = cart.TotalPrice - cart.ShipmentPrice - cart.ShipmentInsurancePrice;
                            cart.ShipmentInsurancePrice = 0;
                            cart.ShipmentPrice = 0;

                            cart.ShipmentPrice = cResponse.Summary.ShippingCharges;
                            cart.ShipmentInsurancePrice = cResponse.Summary.ShippingInsurance;
                            cart.TotalPrice = cart.TotalPrice + cart.ShipmentPrice + cart.ShipmentInsurancePrice;

                            // Only the cart row's totals changed, but SaveLocal also rewrites
                            // every line.
                            cart.SaveLocal();
                        }

                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Deletes every line except the first-purchase products, one request per line. After the
        /// last reply it reloads the full cart. If any delete failed, it returns Error with the
        /// text of the "LimpiarCarrito" parameter and leaves the default store unchanged; otherwise
        /// it sets the default store.
        /// </summary>
        public static void CambiarTienda(BranchController tienda, Callback callback)
        {
            CartController cart = GetLocalData();

            //Borrar los productos excepto los de primera compra
            List<CartProductController> carrito = cart?.Productos ?? new List<CartProductController>();
            List<ProductoPrimeraCompra> productosPrimeraCompra = GetProductosPrimeraCompra();
            // RemoveAll works on the cart's cached list itself, so this changes only the in-memory
            // copy. The stored rows change only when the delete replies replace the cart.
            carrito.RemoveAll(p => productosPrimeraCompra.Any(p2 => p2.ProductoId == p.ProductId && p2.SKU == p.Sku));

            // Replies are counted in intentoBorrados and successes in borrados. The follow-up runs
            // once, on the reply that makes intentoBorrados equal total.
            int total = carrito.Count;
            int borrados = 0;
            int intentoBorrados = 0;

            if (carrito.Count > 0)
            {
                carrito.ForEach(producto =>
                {
                    CartController.EliminarProductoRemote(producto.CommerceItemId, (requestStatus, message) =>
                    {
                        intentoBorrados++;
                        if (requestStatus == RequestStatusEnum.Success)
                        {
                            borrados++;
                        }

                        if (total == intentoBorrados)
                        {
                            // The reload brings in the balance and coupons before the result is
                            // judged. Its own status is not checked, and only the delete count
                            // decides what happens next.
                            GetCarritoRemote(true, false, (respuestaCarrito, mensajeCarrito) =>
                            {
                                if(borrados < total)
                                {
                                    string mensaje = ParametroController.GetParametroValor("LimpiarCarrito");
                                    callback?.Invoke(RequestStatusEnum.Error, mensaje);
                                    return;
                                }

                                UserPreferencesController.UpdateTiendaPredeterminada(tienda.Id, (estatus, mensaje) =>
                                {
                                    callback?.Invoke(estatus, mensaje);
                                });
                            });
                        }
                    });
                });
            }
            else
            {
                // An empty list (or no cart) skips the deletes and goes straight to the store
                // update.
                UserPreferencesController.UpdateTiendaPredeterminada(tienda.Id, (estatus, mensaje) =>
                {
                    callback?.Invoke(estatus, mensaje);
                });
            }
        }


        /// <summary>
        /// The "SKUPrimeraCompra" parameter holds a JSON array of first-purchase products. A null
        /// or empty value gives an empty list, and JSON that does not parse throws to the caller.
        /// </summary>
        public static List<ProductoPrimeraCompra> GetProductosPrimeraCompra()
        {
            string parametro = ParametroController.GetParametroValor("SKUPrimeraCompra");

            if (!string.IsNullOrEmpty(parametro))
            {
                return JsonConvert.DeserializeObject<List<ProductoPrimeraCompra>>(parametro);
            }

            return new List<ProductoPrimeraCompra>();
        }

        /// <summary>
        /// Sends STORE with storeId for pickup, or POSTAL_CODE with country and postal code for
        /// shipping. For example, AddressShipping with code 01000 sends checkingType POSTAL_CODE,
        /// addressCountryCode Mexico and addressPostalCode 01000. Any other method sends an empty
        /// checkingType and no location.
        /// </summary>
        public static void GetProductosDisponibles(ShippingMethodEnum shippingMethod, string storeId, AddressController address, Callback callback)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters = new Dictionary<string, object>
            {
                { "checkingType", shippingMethod == ShippingMethodEnum.StorePickUp ? "STORE" : shippingMethod == ShippingMethodEnum.AddressShipping ? "POSTAL_CODE" : string.Empty }
            };

            if (shippingMethod == ShippingMethodEnum.AddressShipping)
            {
                parameters.Add("addressCountryCode", "Mexico");
                // A null address sends an empty postal code rather than failing.
                parameters.Add("addressPostalCode", address == null ? string.Empty : address.PostalCode);
            }
            else if (shippingMethod == ShippingMethodEnum.StorePickUp)
            {
                parameters.Add("storeId", storeId);
            }



            // Cleared before the request so that an old list is not used after a failed or empty
            // reply. It is replaced only when the reply carries a non-null Unavailable list.
            ProductoAgotado = new List<ProductoAgotado>();
            Remote.Instance.RequestString("POST", Remote.Instance.ApiGetProductoDisponible, headers, parameters, (requestStatus, response, error) =>
            {
                string message = error;

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        ProductoAgotadoRespuesta respuesta = JsonConvert.DeserializeObject<ProductoAgotadoRespuesta>(response);

                        if (respuesta != null && respuesta.Unavailable != null)
                        {
                            ProductoAgotado = respuesta.Unavailable;
                        }

                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch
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
        /// Removes every out-of-stock line that has a commerce item id, then reloads the full cart
        /// once the last removal replies. A list with no commerce item id returns a Warning with
        /// no request.
        /// </summary>
        public static void RemoveProductoAgotado(Callback callback)
        {
            // An empty list also lands here, because All is true on an empty sequence.
            if (ProductoAgotado == null || ProductoAgotado.All(p => string.IsNullOrEmpty(p.CommerceItemId)))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "No hay productos a eliminar");
                return;
            }

            int intentoBorrados = 0;
            int borrados = 0;
            int total = ProductoAgotado.Count;
            // The copy is what the loop walks, because each EliminarProductoRemote reply removes
            // its entry from the static list while other requests are still pending.
            List<ProductoAgotado> productos = ProductoAgotado.Where(p => !string.IsNullOrEmpty(p.CommerceItemId)).ToList();
            productos.ForEach(producto =>
            {
                CartController.EliminarProductoRemote(producto.CommerceItemId, (requestStatus, message) =>
                {
                    intentoBorrados++;
                    if (requestStatus == RequestStatusEnum.Success)
                    {
                        borrados++;
                    }

                    // Completion is counted against the copy, so the reload runs once, on the
                    // final reply.
                    if (productos.Count == intentoBorrados)
                    {
                        // The full reload (balance and coupons) runs before the result is
                        // reported.
                        GetCarritoRemote(true, false, (respuestaCarrito, mensajeCarrito) =>
                        {
                            if (borrados < total)
                            {
                                callback?.Invoke(RequestStatusEnum.Warning, "No hemos podido eliminar todos los productos agotados. Por favor verifica tu conexión a internet y vuelve a intentarlo.");
                                return;
                            }
                            callback?.Invoke(RequestStatusEnum.Success, "Productos agotados eliminados.");
                        });
                    }
                });
            });
        }
		
		/// <summary>
		/// Maps the payment and shipping enums to the string codes the server expects, adds the
		/// fields the shipping method needs, and posts the order. The callback receives the
		/// transport status and error text; the response body is not read.
		/// </summary>
		public void RegistrarOrden(PaymentMethodEnum pago,
            ShippingMethodEnum envio,
            string nota,
            string paqueteriaId,
            string addressId,
            bool seguro,
            bool factura,
            string saldoFavor,
            string shippingStoreId,
            Callback callback)
        {
			Dictionary<string, string> headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };
            UserSessionController session = UserSessionController.GetLocalData();
            Dictionary<string, object> parameters;


            // Any enum value not listed maps to an empty string. For example, Card with
            // StorePickUp sends creditCardPayment, storepickup and then shippingStoreId.
            parameters = new Dictionary<string, object>
            {
                { "paymentType", pago == PaymentMethodEnum.Card ? "creditCardPayment" : pago == PaymentMethodEnum.Store ? "inStorePayment" : pago == PaymentMethodEnum.StoreCredit ? "storeCredit" : pago == PaymentMethodEnum.Cash ? "cashPayment" : String.Empty },
                { "isFacturaRequired", factura },
                { "shippingType", envio == ShippingMethodEnum.AddressShipping ? "shiptoaddress" : envio == ShippingMethodEnum.StorePickUp ? "storepickup" : String.Empty },
                { "agentNote", nota == null ? string.Empty : nota },
            };

            if (envio == ShippingMethodEnum.StorePickUp)
            {
                parameters.Add("shippingStoreId", shippingStoreId);
            }
            else if (envio == ShippingMethodEnum.AddressShipping)
            {
                parameters.Add("shippingAddressId", addressId);
                parameters.Add("shippingCarrierId", paqueteriaId);
                parameters.Add("isOptedForInsurance", seguro);
            }

            // saldoFavor must be a number in the current culture's format, because null or
            // non-numeric text throws before any request. A positive value is sent as the original
            // string.
            if(double.Parse(saldoFavor) > 0)
            {
                parameters.Add("storeCreditAmount", saldoFavor);
            }


            Remote.Instance.RequestString("POST", Remote.Instance.ApiAddOrden, headers, parameters, (requestStatus, response, error) =>
            {
                callback?.Invoke(requestStatus, error);
            });
        }
		
        #endregion


        /// <summary>
        /// Changes only the local database. A cart without an Id is saved first so it gets an
        /// auto-increment Id to use as CartId. An existing line with the same product and size has
        /// its quantity increased; otherwise a new line is stored.
        /// </summary>
        public void AddProduct(long productId, string size, long quantity, string sku)
        {
            if (!Id.HasValue)
                SaveLocal();

            if (Productos == null)
            {
                CartProductController product = new CartProductController()
                {
                    CartId = Id.Value,
                    ProductId = productId,
                    Quantity = quantity,
                    Size = size,
                    Sku = sku
                };
                product.SaveLocal();
                Productos = new List<CartProductController>() { product };
            }
            else
            {
                // The lookup uses product id and size only, so sku is used only when a new line is
                // created.
                var storedProduct = CartProductController.GetLocalDataForProductId(productId, size);

                if (storedProduct == null)
                {
                    storedProduct = new CartProductController()
                    {
                        CartId = Id.Value,
                        ProductId = productId,
                        Quantity = quantity,
                        Size = size,
                        Sku = sku
                    };
                    storedProduct.SaveLocal();
                    Productos.Add(storedProduct);
                }
                else
                {
                    // For example, adding 2 to a stored line with quantity 1 saves 3.
                    storedProduct.Quantity += quantity;
                    storedProduct.SaveLocal();
                    // storedProduct is a separate object from the one in the cached list, so the
                    // list is reloaded to show the new quantity.
                    this.products = CartProductController.GetAllLocalDataForCart(Id.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// The body runs only when Remote.Instance.UseLocalDemo is set. It builds an order locally
        /// from the cart's totals and lines, saves it, deletes the cart, and calls back after a
        /// delayed response.
        /// </summary>
        public void PurchaseCart(PaymentMethodEnum paymentMethod, string card, ShippingMethodEnum shippingMethod, string address, Callback callback)
        {
            if (Remote.Instance.UseLocalDemo)
            {

                // These five summary lines copy the cart's subtotal, shipping, insurance, discount
                // and credit fields as they stand.
                var items = new List<OrderItemController>()
                {
                    new OrderItemController()
                    {
                        Name = "Productos",
                        Precio = this.SubtotalPrice
                    },
                    new OrderItemController()
                    {
                        Name = "Envío",
                        Precio = this.ShipmentPrice
                    },
                    new OrderItemController()
                    {
                        Name = "Seguro de envío",
                        Precio = this.ShipmentInsurancePrice
                    },
                    new OrderItemController()
                    {
                        Name = "Descuento",
                        Precio = this.TotalDiscount
                    },
                    new OrderItemController()
                    {
                        Name = "Saldo a favor",
                        Precio = this.Credit
                    }
                };
                var products = new List<OrderProductController>();
                // Productos is read here, before DeleteLocal, so the order keeps the lines. A line
                // with no TotalPrice gets 0.
                this.Productos.ForEach(product =>
                {
                    products.Add(new OrderProductController()
                    {
                        PrecioTotal = product.TotalPrice.GetValueOrDefault(),
                        ProductId = product.ProductId,
                        Quantity = product.Quantity,
                        Size = product.Size
                    });
                });

                // PaymentCard keeps the last four characters of card. A null card gives null, and
                // a card shorter than four characters throws.
                OrderController order = new OrderController()
                {
                    Address = address,
                    BranchId = UserSessionController.GetLocalData().DefaultBranchId,
                    Date = DateTime.Today,
                    Items = items,
                    OrderMethod = OrderMethodEnum.App,
                    PaymentCard = card?.Substring(card.Length - 4),
                    PaymentCode = paymentMethod == PaymentMethodEnum.Cash ? "9876-54321-9876-54321" : null,
                    PaymentMethod = paymentMethod,
                    Products = products,
                    ShippingCode = shippingMethod == ShippingMethodEnum.AddressShipping ? "9876-54321-9876-54321" : null,
                    ShippingCompany = shippingMethod == ShippingMethodEnum.AddressShipping ? "Delibird" : null,
                    ShippingUrl = shippingMethod == ShippingMethodEnum.AddressShipping ? "https://example.com" : null,
                    ShippingMethod = shippingMethod,
                    Status = OrderStatusEnum.Received,
                    TotalPrice = TotalPrice
                };

                order.SaveLocal();

                // The cart and its lines are deleted only after the order has been saved.
                DeleteLocal();

                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, string.Format("<p>Tu pedido fue registrado con el número <strong>{0}</strong>.</p><p>Podrás consultar tus referencias de pago en lo detalles de tu orden.</p><p>Te enviamos un correo con el resumen de tu compra.</p>", order.Id));
                }, 1000);
            }
        }

        /// <summary>
        /// Deletes the lines first and then the cart row. Reading Productos may lazy-load the
        /// stored lines for this Id, so stored lines are deleted even when none were loaded yet.
        /// </summary>
        public void DeleteLocal()
        {
            Productos?.ForEach(item =>
            {
                item.DeleteLocal();
            });

            Console.WriteLine("[CartController] Deleting id{0}…", Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[CartController] Deleted id{0}.", Id);
        }

        /// <summary>
        /// The cart row is written first so that a new cart gets its auto-increment Id from
        /// sqlite-net. Each line is then stamped with that Id and saved.
        /// </summary>
        public void SaveLocal()
        {
            Console.WriteLine("[CartController] Saving id{0}…", Id);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[CartController] Saved id{0}.", Id);

            Productos?.ForEach(item =>
            {
                // Id.Value throws if the Id is still null at this point.
                item.CartId = Id.Value;
                item.SaveLocal();
            });
        }


    }
}
