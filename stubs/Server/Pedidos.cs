// Stands in for the maker's gateway order services: the member's order history, an order's detail and payment
// references (the "pedidos" table: data/pedidos.json and the orders applyPayment adds), and the courier's tracking of
// shipping guides (its own gateway address "rastreo", double envelope) from data/rastreo.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public static class HistorialPedidos
    {
        static readonly Dictionary<string, string> estados = new Dictionary<string, string>
        {
            { "Received", "Pedido recibido" }, { "Processing", "En preparación" }, { "Shipped", "Enviado" }, { "Delivered", "Entregado" },
        };

        [ModuleInitializer]
        internal static void Registrar()
        {
            ServidorGateway.Rutas["getorderhistory"] = Historial;
            ServidorGateway.Rutas["getorderdetail"] = Detalle;
            ServidorGateway.Rutas["getpaymentreferences"] = Referencias;
            ServidorGateway.Areas.Add((app, datos) => ServidorGateway.Mapear(app, datos, "/gw/rastreo", Rastreo, doble: true));
        }

        static List<Pedido> DelSocio(Llamada llamada)
        {
            lock (llamada.Datos.Candado)
                return llamada.Datos.Tabla("pedidos").Where(p => (long)p["ProfileId"] == llamada.Usuario.ProfileId).Select(p => p.ToObject<Pedido>()).ToList();
        }

        static Pedido Buscar(Llamada llamada) =>
            DelSocio(llamada).FirstOrDefault(p => p.Id == ((long?)llamada.Entrada["orderId"] ?? 0))
            ?? throw new Falla("El pedido no existe o no pertenece a tu cuenta.");

        static object Historial(Llamada llamada)
        {
            int inicio = (int?)llamada.Entrada["startIndex"] ?? -1, cuantos = (int?)llamada.Entrada["howMany"] ?? 0;
            if (inicio < 0 || cuantos <= 0)
                throw new Falla("La página solicitada no es válida.");
            var lista = DelSocio(llamada);
            var orden = (string)llamada.Entrada["sort"] == "asc"
                ? lista.OrderBy(p => p.Fecha).ThenBy(p => p.Id)
                : lista.OrderByDescending(p => p.Fecha).ThenByDescending(p => p.Id);
            return new { Total = lista.Count, Orders = orden.Skip(inicio).Take(cuantos).Select(p => Orden(llamada.Datos, p)).ToList() };
        }

        static object Detalle(Llamada llamada)
        {
            Pedido pedido = Buscar(llamada);
            JObject orden = Orden(llamada.Datos, pedido);
            lock (llamada.Datos.Candado)
            {
                var productos = llamada.Datos.Tabla("productos");
                orden["Products"] = new JArray(pedido.Lineas.Select(l =>
                {
                    var producto = productos.FirstOrDefault(p => (long)p["Id"] == l.ProductId);
                    int talla = ((string)producto?["SKU"])?.Split('|').ToList().IndexOf(l.Sku) ?? -1;
                    return new JObject
                    {
                        ["ProductId"] = l.ProductId, ["Sku"] = l.Sku, ["Codigo"] = (string)producto?["Codigo"], ["Nombre"] = (string)producto?["Nombre"],
                        ["Size"] = talla < 0 ? null : ((string)producto["Talla"]).Split('|').ElementAtOrDefault(talla),
                        ["Quantity"] = l.Cantidad, ["PrecioTotal"] = l.Precio * l.Cantidad,
                    };
                }));
            }
            orden["Items"] = new JArray(new[] { ("Productos", Subtotal(pedido)), ("Envío", pedido.Envio), ("Seguro de envío", pedido.Seguro),
                ("Descuento", 0 - pedido.Descuento), ("Saldo a favor", 0 - pedido.SaldoFavor) }.Select(i => new JObject { ["Name"] = i.Item1, ["Precio"] = i.Item2 }));
            return new { Order = orden };
        }

        static object Referencias(Llamada llamada)
        {
            Pedido pedido = Buscar(llamada);
            var referencias = pedido.ReferenciaPago == null ? new JObject() : JObject.FromObject(pedido.ReferenciaPago);
            referencias["OrderNumber"] = pedido.Id.ToString();
            return referencias;
        }

        // The courier's events of the guides asked for; a guide it has no events of adds none.
        static object Rastreo(Llamada llamada)
        {
            var guias = llamada.Entrada["guias"]?.Values<string>().Where(g => !string.IsNullOrEmpty(g)).ToList() ?? new List<string>();
            if (guias.Count == 0)
                throw new Falla("Tu pedido aún no tiene guía de envío; podrás rastrearlo cuando la paquetería lo recoja.");
            lock (llamada.Datos.Candado)
                return new { Eventos = llamada.Datos.Tabla("rastreo").Where(r => guias.Contains((string)r["Guia"])).SelectMany(r => r["Eventos"]).ToList() };
        }

        static double Subtotal(Pedido pedido) => pedido.Lineas.Sum(l => l.Precio * l.Cantidad);

        // An order in the app's Order shape (without its products and price lines).
        static JObject Orden(Datos datos, Pedido pedido)
        {
            bool domicilio = pedido.MetodoEnvio == "AddressShipping";
            JToken direccion;
            lock (datos.Candado)
                direccion = domicilio ? datos.Tabla("direcciones").FirstOrDefault(d => (string)d["AddressId"] == pedido.AddressId) : null;
            return new JObject
            {
                ["Id"] = pedido.Id, ["Date"] = pedido.Fecha, ["OrderMethod"] = "App", ["Status"] = pedido.Estatus,
                ["StatusLongName"] = pedido.Estatus == "Shipped" && !domicilio ? "Listo para recoger" : estados.GetValueOrDefault(pedido.Estatus, pedido.Estatus),
                ["TotalPrice"] = Math.Round(Subtotal(pedido) + pedido.Envio + pedido.Seguro - pedido.Descuento - pedido.SaldoFavor, 2),
                ["TotalProducts"] = pedido.Lineas.Sum(l => l.Cantidad),
                ["Paid"] = pedido.MetodoPago is not ("Cash" or "Store") || pedido.Estatus != "Received",
                ["LastDayPayment"] = pedido.FechaLimitePago ?? pedido.Fecha,
                ["PaymentMethod"] = pedido.MetodoPago, ["PaymentCard"] = pedido.Tarjeta, ["PaymentCode"] = pedido.ReferenciaPago?.PaynetRefCode,
                ["ShippingMethod"] = pedido.MetodoEnvio, ["ShippingMethodName"] = domicilio ? "Envío a domicilio" : "Recoger en tienda",
                ["ShippingCompany"] = pedido.Paqueteria, ["ShippingCode"] = pedido.Guia,
                ["Address"] = direccion == null ? null : string.Join(", ", $"{direccion["Address1"]} {direccion["BuildingNumber"]} {direccion["DoorNumber"]}".Trim(),
                    direccion["Colony"], direccion["City"], direccion["State"], "C.P. " + direccion["PostalCode"]),
                ["BranchId"] = pedido.TiendaId,
            };
        }
    }
}
