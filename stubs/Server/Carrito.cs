// Stands in for the maker's gateway services of the cart and checkout: adding and changing lines, coupons, couriers and
// shipping cost, availability, store information and stock, and the payment that makes the order (kept as a Pedido).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    // An order, with the fields of the records of data/pedidos.json. The orders applyPayment makes are added to that
    // "pedidos" table (the members' orders, by ProfileId), so they list with the data's and read the same.
    // Estatus, MetodoPago and MetodoEnvio hold the names of the app's OrderStatusEnum, PaymentMethodEnum, ShippingMethodEnum;
    // Precio of a line is its unit price; Paqueteria is the courier's name; cash and in-store payments carry
    // FechaLimitePago and ReferenciaPago; Factura (an invoice was asked for) is the one field the data's records lack.
    public class Pedido
    {
        public long Id { get; set; }
        public long ProfileId { get; set; }
        public DateTime Fecha { get; set; }
        public string Estatus { get; set; }
        public string MetodoPago { get; set; }
        public string Tarjeta { get; set; }
        public string MetodoEnvio { get; set; }
        public string AddressId { get; set; }
        public string Paqueteria { get; set; }
        public string Guia { get; set; }
        public double Envio { get; set; }
        public double Seguro { get; set; }
        public double Descuento { get; set; }
        public double SaldoFavor { get; set; }
        public long? TiendaId { get; set; }
        public bool Factura { get; set; }
        public DateTime? FechaLimitePago { get; set; }
        public ReferenciaPedido ReferenciaPago { get; set; }
        public List<LineaPedido> Lineas { get; set; } = new List<LineaPedido>();

        static readonly JsonSerializer sinNulos = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

        // Gives the order the next number (numerado completes what depends on it) and keeps it.
        public static Pedido Agregar(Datos datos, Pedido pedido, Action<Pedido> numerado = null)
        {
            lock (datos.Candado)
            {
                var tabla = (JArray)datos.Tabla("pedidos");
                pedido.Id = tabla.Select(p => (long)p["Id"]).DefaultIfEmpty(300100).Max() + 1;
                numerado?.Invoke(pedido);
                tabla.Add(JObject.FromObject(pedido, sinNulos));
                return pedido;
            }
        }
    }

    public class ReferenciaPedido
    {
        public string PaynetRefCode { get; set; }
        public string DvAppBanorte { get; set; }
        public string DvAppBancomer { get; set; }
        public string DvAppSantander { get; set; }
        public string DvAppBanamex { get; set; }
        public string DvAppHsbc { get; set; }
    }

    public class LineaPedido
    {
        public long ProductId { get; set; }
        public string Sku { get; set; }
        public long Cantidad { get; set; }
        public double Precio { get; set; }
    }

    public static class CarritoCompra
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Registrar()
        {
            var rutas = ServidorGateway.Rutas;
            rutas["additemtoorder"] = Agregar;
            rutas["setorderbycommerceid"] = Cambiar;
            rutas["claimcoupon"] = ReclamarCupon;
            rutas["removecoupon"] = QuitarCupon;
            rutas["getappliedcoupon"] = l => new { CouponCodes = Carritos.De(l.Datos, l.Usuario).Cupones.ToList() };
            rutas["getshippingcarriers"] = Paqueterias;
            rutas["calculateshippingcost"] = CostoEnvio;
            rutas["checkavailable"] = Disponibles;
            rutas["getstoreinfo"] = InformacionTienda;
            rutas["getinventorybystore"] = l => Inventario(l, true);
            rutas["getinventorybystorewithoutfulfillmentzones"] = l => Inventario(l, false);
            rutas["applypayment"] = Pagar;
        }

        static object Agregar(Llamada l)
        {
            long productId = (long?)l.Entrada["productId"] ?? 0;
            if ((bool?)Carritos.Producto(l.Datos, productId)?["Descontinuado"] == true)
                throw new Falla("Este producto ya no está a la venta.");
            Carritos.Agregar(l.Datos, l.Usuario, productId, (string)l.Entrada["catalogRefIds"], (long?)l.Entrada["quantity"] ?? 0);
            return Carritos.Resumen(l.Datos, l.Usuario);
        }

        // The body gives the quantity of each line by its commerce item id; 0 takes the line out.
        static object Cambiar(Llamada l)
        {
            lock (l.Datos.Candado)
            {
                var carrito = Carritos.De(l.Datos, l.Usuario);
                var cambios = l.Entrada.Properties().Select(p => (Linea: carrito.Lineas.FirstOrDefault(x => x.CommerceItemId == p.Name), Cantidad: (long)p.Value)).ToList();
                if (cambios.Any(c => c.Linea == null))
                    throw new Falla("Un producto ya no está en tu carrito. Actualiza tu carrito.");
                if (cambios.Any(c => c.Cantidad < 0))
                    throw new Falla("La cantidad no es válida.");
                cambios.ForEach(c => c.Linea.Quantity = c.Cantidad);
                carrito.Lineas.RemoveAll(x => x.Quantity == 0);
            }
            return Carritos.Resumen(l.Datos, l.Usuario);
        }

        static string Codigo(Llamada l) => ((string)l.Entrada["couponClaimCode"] ?? "").Trim().ToUpperInvariant();

        static object ReclamarCupon(Llamada l)
        {
            string codigo = Codigo(l);
            if (!l.Datos.Tabla("cupones").Any(c => (string)c["Codigo"] == codigo))
                throw new Falla($"El cupón {codigo} no existe.");
            lock (l.Datos.Candado)
                Carritos.De(l.Datos, l.Usuario).Cupones.Add(codigo);
            return Carritos.Resumen(l.Datos, l.Usuario);
        }

        static object QuitarCupon(Llamada l)
        {
            string codigo = Codigo(l);
            lock (l.Datos.Candado)
                if (!Carritos.De(l.Datos, l.Usuario).Cupones.Remove(codigo))
                    throw new Falla($"El cupón {codigo} no está aplicado.");
            return Carritos.Resumen(l.Datos, l.Usuario);
        }

        static string Estado(Datos datos, string cp) =>
            (string)datos.Tabla("codigospostales").FirstOrDefault(c => (string)c["PostalCode"] == cp)?["State"];

        static List<JToken> Envios(Datos datos, string estado) =>
            datos.Tabla("envios").Where(e => e["Estados"].Any(x => (string)x == estado)).ToList();

        static object Paqueterias(Llamada l)
        {
            string cp = (string)l.Entrada["postalCode"];
            var envios = Envios(l.Datos, Estado(l.Datos, cp) ?? throw new Falla($"No encontramos el código postal {cp}."));
            if (envios.Count == 0)
                throw new Falla($"Ninguna paquetería entrega en el código postal {cp}.");
            return new { ShippingCarriers = envios.Select(e => new { Id = (string)e["Id"], CarrierName = (string)e["CarrierName"], CarrierUrl = (string)e["CarrierUrl"] }) };
        }

        // The member's address and a courier that delivers in its state.
        static (JToken Direccion, JToken Paqueteria) Entrega(Llamada l)
        {
            string id = (string)l.Entrada["shippingAddressId"], paqueteria = (string)l.Entrada["shippingCarrierId"];
            JToken direccion;
            lock (l.Datos.Candado)
                direccion = l.Datos.Tabla("direcciones").FirstOrDefault(d => (long)d["ProfileId"] == l.Usuario.ProfileId && (string)d["AddressId"] == id)
                    ?? throw new Falla("Elige una de tus direcciones de entrega.");
            var envio = Envios(l.Datos, Estado(l.Datos, (string)direccion["PostalCode"])).FirstOrDefault(e => (string)e["Id"] == paqueteria)
                ?? throw new Falla("Elige una paquetería que entregue en tu dirección.");
            return (direccion, envio);
        }

        // Shipping is the courier's cost; insurance, when chosen, its percentage of what the goods cost after discounts.
        static (double Subtotal, double Descuento, double Envio, double Seguro) Cuenta(Llamada l, JToken paqueteria, bool seguro)
        {
            var (subtotal, descuento) = Carritos.Importes(l.Datos, l.Usuario);
            double envio = paqueteria == null ? 0 : (double)paqueteria["Costo"];
            double importeSeguro = paqueteria != null && seguro ? Math.Round((subtotal - descuento) * (double)paqueteria["SeguroPorcentaje"] / 100, 2) : 0;
            return (subtotal, descuento, envio, importeSeguro);
        }

        static object CostoEnvio(Llamada l)
        {
            var c = Cuenta(l, Entrega(l).Paqueteria, (bool?)l.Entrada["isOptedForInsurance"] ?? false);
            double total = c.Subtotal - c.Descuento + c.Envio + c.Seguro;
            return new { Summary = new { Subtotal = c.Subtotal, Discount = c.Descuento, ShippingCharges = c.Envio, ShippingInsurance = c.Seguro, Total = total, TotalToPay = total, PositiveBalance = 0, RoundUp = 0 } };
        }

        static JToken Tienda(Datos datos, string id) =>
            datos.Tabla("tiendas").FirstOrDefault(t => t["LocationId"].ToString() == id && (bool)t["Active"]);

        static JToken TiendaPickUp(Datos datos, string id)
        {
            var tienda = Tienda(datos, id) ?? throw new Falla("Elige una tienda.");
            return (bool)tienda["PickUp"] ? tienda : throw new Falla($"{tienda["Name"]} no entrega pedidos en tienda.");
        }

        // Lines of the cart that the stores can't fill: a pickup store's stock, or the stock of the stores in the address's state.
        static List<LineaCarrito> Agotados(Datos datos, Usuario usuario, IEnumerable<string> tiendas)
        {
            var inventario = datos.Tabla("inventario");
            lock (datos.Candado)
                return Carritos.De(datos, usuario).Lineas
                    .Where(x => tiendas.Sum(t => (long?)inventario[x.Sku]?[t] ?? 0) < x.Quantity).ToList();
        }

        static IEnumerable<string> TiendasDelEstado(Datos datos, string estado) =>
            datos.Tabla("tiendas").Where(t => (bool)t["Active"] && (string)t["StateAdress"] == estado).Select(t => t["LocationId"].ToString()).ToList();

        static object Disponibles(Llamada l)
        {
            JObject e = l.Entrada;
            IEnumerable<string> tiendas = (string)e["checkingType"] switch
            {
                "STORE" => new[] { TiendaPickUp(l.Datos, (string)e["storeId"])["LocationId"].ToString() },
                "POSTAL_CODE" => TiendasDelEstado(l.Datos, Estado(l.Datos, (string)e["addressPostalCode"]) ?? throw new Falla($"No encontramos el código postal {e["addressPostalCode"]}.")),
                _ => throw new Falla("Elige cómo quieres recibir tu pedido."),
            };
            return new
            {
                Unavailable = Agotados(l.Datos, l.Usuario, tiendas).Select(x => new
                {
                    Internet_Code = Carritos.Producto(l.Datos, x.ProductId)?["Codigo"]?.ToString(),
                    ProductId = x.ProductId.ToString(),
                    Sku_Id = x.Sku,
                    x.CommerceItemId,
                }),
            };
        }

        static object InformacionTienda(Llamada l)
        {
            var t = Tienda(l.Datos, (string)l.Entrada["storeId"]) ?? throw new Falla("La tienda no existe.");
            return new
            {
                Name = (string)t["Name"],
                Address = $"{t["Address1"]}, {t["Colony"]}, {t["City"]}, {t["StateAdress"]}, C.P. {t["PostalCode"]}",
                Hours = (string)t["Hours"],
                PhoneNumber = (string)t["PhoneNumber"],
            };
        }

        // Stock of each size of the product in the active stores; by store, only in the stores of the location's state.
        static object Inventario(Llamada l, bool porZona)
        {
            var producto = Carritos.Producto(l.Datos, (long?)l.Entrada["productId"] ?? 0) ?? throw new Falla("El producto no existe.");
            var tiendas = l.Datos.Tabla("tiendas").Where(t => (bool)t["Active"]).ToList();
            if (porZona)
            {
                var tienda = Tienda(l.Datos, l.Entrada["locationId"]?.ToString()) ?? throw new Falla("Elige tu tienda.");
                tiendas = tiendas.Where(t => (string)t["StateAdress"] == (string)tienda["StateAdress"]).ToList();
            }
            var inventario = l.Datos.Tabla("inventario");
            return new
            {
                Inventories = ((string)producto["SKU"]).Split('|').SelectMany(sku => tiendas.Select(t => new
                {
                    SkuId = sku,
                    LocationId = (long)t["LocationId"],
                    Nombre = (string)t["Name"],
                    Stock = (int?)inventario[sku]?[t["LocationId"].ToString()] ?? 0,
                })),
            };
        }

        // The balance of the member's store credit: the movements not voided, redemptions taken off.
        public static double Saldo(Datos datos, Usuario usuario) =>
            datos.Tabla("saldos").FirstOrDefault(s => (string)s["MembershipNumber"] == usuario.MembershipNumber)?["Movimientos"]
                .Where(m => (string)m["VoidFlag"] != "true")
                .Sum(m => double.Parse((string)m["ActivityAmount"], CultureInfo.InvariantCulture) * ((string)m["TransactionType"] == "Redemption" ? -1 : 1)) ?? 0;

        static readonly Dictionary<string, string> pagos = new Dictionary<string, string>
        {
            { "creditCardPayment", "Card" }, { "inStorePayment", "Store" }, { "storeCredit", "StoreCredit" }, { "cashPayment", "Cash" },
        };

        // Makes the order of the cart as it is now, takes the store credit used, and leaves the member a new empty cart.
        static object Pagar(Llamada l)
        {
            // No charge is made for any payment type: the body's card fields are never read, and
            // the order is only written to the data with status Received, whereas the gateway this
            // imitates takes the payment for the order.
            JObject e = l.Entrada;
            Datos datos = l.Datos;
            if (!pagos.TryGetValue((string)e["paymentType"] ?? "", out string metodoPago))
                throw new Falla("Elige una forma de pago.");
            bool domicilio = (string)e["shippingType"] == "shiptoaddress";
            if (!domicilio && (string)e["shippingType"] != "storepickup")
                throw new Falla("Elige cómo quieres recibir tu pedido.");
            lock (datos.Candado)
            {
                var carrito = Carritos.De(datos, l.Usuario);
                var entrega = domicilio ? Entrega(l) : default;
                var tienda = domicilio ? null : TiendaPickUp(datos, (string)e["shippingStoreId"]);
                var tiendas = domicilio ? TiendasDelEstado(datos, Estado(datos, (string)entrega.Direccion["PostalCode"])) : new[] { tienda["LocationId"].ToString() };
                if (Agotados(datos, l.Usuario, tiendas).Count > 0)
                    throw new Falla("Algunos productos de tu carrito ya no están disponibles. Revisa tu carrito.");
                var c = Cuenta(l, entrega.Paqueteria, domicilio && ((bool?)e["isOptedForInsurance"] ?? false));
                double total = c.Subtotal - c.Descuento + c.Envio + c.Seguro;
                double credito = Math.Min(total, double.Parse((string)e["storeCreditAmount"] ?? "0", CultureInfo.InvariantCulture));
                if (credito > Saldo(datos, l.Usuario) + 0.005)
                    throw new Falla("Tu saldo a favor no alcanza para este pago.");

                var ahora = DateTime.Now;
                var pedido = new Pedido
                {
                    ProfileId = l.Usuario.ProfileId,
                    Fecha = new DateTime(ahora.Year, ahora.Month, ahora.Day, ahora.Hour, ahora.Minute, ahora.Second),
                    Estatus = "Received",
                    MetodoPago = metodoPago,
                    MetodoEnvio = domicilio ? "AddressShipping" : "StorePickUp",
                    AddressId = (string)entrega.Direccion?["AddressId"],
                    Paqueteria = (string)entrega.Paqueteria?["CarrierName"],
                    Envio = c.Envio,
                    Seguro = c.Seguro,
                    Descuento = c.Descuento,
                    SaldoFavor = credito,
                    TiendaId = domicilio ? l.Usuario.DefaultStoreId : (long)tienda["LocationId"],
                    Factura = (bool?)e["isFacturaRequired"] ?? false,
                    Lineas = carrito.Lineas.Select(x => new LineaPedido { ProductId = x.ProductId, Sku = x.Sku, Cantidad = x.Quantity, Precio = Carritos.Precio(datos, l.Usuario, x.ProductId) }).ToList(),
                };
                Pedido.Agregar(datos, pedido, p =>
                {
                    if (metodoPago is not ("Cash" or "Store"))
                        return;
                    p.FechaLimitePago = p.Fecha.Date.AddDays(3).AddHours(23).AddMinutes(59);
                    string referencia = $"9{p.Id}1{p.ProfileId % 100000000:D8}";
                    p.ReferenciaPago = new ReferenciaPedido
                    {
                        PaynetRefCode = string.Join(" ", Enumerable.Range(0, 4).Select(i => referencia.Substring(i * 4, 4))),
                        DvAppBanorte = $"{p.Id}4", DvAppBancomer = $"{p.Id}5", DvAppSantander = $"{p.Id}6", DvAppBanamex = $"{p.Id}7", DvAppHsbc = $"{p.Id}8",
                    };
                });
                if (credito > 0)
                    Redimir(datos, l.Usuario, pedido, credito);
                Carritos.Vaciar(datos, l.Usuario);
                return new { OrderId = pedido.Id, Total = total };
            }
        }

        static void Redimir(Datos datos, Usuario usuario, Pedido pedido, double monto)
        {
            var saldos = (JArray)datos.Tabla("saldos");
            var cuenta = saldos.FirstOrDefault(s => (string)s["MembershipNumber"] == usuario.MembershipNumber);
            if (cuenta == null)
                saldos.Add(cuenta = new JObject { ["MembershipNumber"] = usuario.MembershipNumber, ["Currency"] = "MXN", ["Movimientos"] = new JArray() });
            ((JArray)cuenta["Movimientos"]).Add(new JObject
            {
                ["TenderTranId"] = "T" + pedido.Id, ["TransactionType"] = "Redemption", ["ActivityAmount"] = monto.ToString("0.00", CultureInfo.InvariantCulture),
                ["ActivityDateTime"] = pedido.Fecha, ["Comments"] = $"Pago del pedido {pedido.Id}", ["LocationId"] = pedido.TiendaId?.ToString(), ["VoidFlag"] = "false",
            });
        }
    }
}
