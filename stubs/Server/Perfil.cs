// Stands in for the maker's gateway services of the profile tab: delivery addresses, billing data (RFC), zip codes,
// the member's sales, and the store-credit account (its own gateway address, double envelope).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public static class Perfil
    {
        static readonly string[] camposDireccion = { "AddressNickName", "Address1", "Address3", "BuildingNumber", "DoorNumber", "Colony", "City", "County", "State", "Country", "PostalCode", "PhoneNumber" };
        static readonly string[] camposFacturacion = { "AddressNickName", "Address1", "BuildingNumber", "DoorNumber", "Colony", "City", "State", "Country", "PostalCode", "PhoneNumber" };

        [ModuleInitializer]
        internal static void Registrar()
        {
            var rutas = ServidorGateway.Rutas;
            rutas["getshippingaddresslist"] = l => Lista(l, "direcciones", "AddressList");
            rutas["addshippingaddress"] = l => GuardarDireccion(l, true);
            rutas["updateshippingaddress"] = l => GuardarDireccion(l, false);
            rutas["getbillingaddress"] = l => Lista(l, "facturacion", "BillingAddress");
            rutas["addbillingaddress"] = l => GuardarFacturacion(l, true);
            rutas["updatebillingaddress"] = l => GuardarFacturacion(l, false);
            rutas["querybypostalcode"] = Colonias;
            rutas["getcustomersales"] = Ventas;
            ServidorGateway.Areas.Add((app, datos) => ServidorGateway.Mapear(app, datos, "/gw/gateway/getLastXTransactions", Movimientos, doble: true));
        }

        // The member's records of a table, in the app's {"Output":[{"Status"},{<lista>:[...]}]}.
        static object Lista(Llamada llamada, string tabla, string nombre)
        {
            if ((long?)llamada.Entrada["profileId"] != llamada.Usuario.ProfileId)
                throw new Falla("El perfil no corresponde a tu cuenta.");
            lock (llamada.Datos.Candado)
            {
                var lista = llamada.Datos.Tabla(tabla).Where(r => (long)r["ProfileId"] == llamada.Usuario.ProfileId).ToList();
                return new { Output = new object[] { new { Status = "success" }, new JObject { [nombre] = new JArray(lista) } } };
            }
        }

        static object Error(string mensaje) => new { Output = new[] { new { Status = (string)null, Error = mensaje } } };

        // The colony must be one of the zip code's; null when it is.
        static string ValidarLugar(Llamada llamada, string colonia)
        {
            string cp = (string)llamada.Entrada["postalCode"];
            return llamada.Datos.Tabla("codigospostales").Any(c => (string)c["PostalCode"] == cp && (string)c["Colony"] == colonia)
                ? null : $"La colonia {colonia} no corresponde al código postal {cp}.";
        }

        // The app's fields (camelCase) onto a stored record (PascalCase).
        static void Copiar(JObject entrada, JObject registro, string[] campos)
        {
            foreach (var campo in campos)
                registro[campo] = (string)entrada[char.ToLowerInvariant(campo[0]) + campo.Substring(1)] ?? "";
        }

        static object GuardarDireccion(Llamada llamada, bool nueva)
        {
            JObject entrada = llamada.Entrada;
            string nombre = (string)entrada["addressNickName"], id = (string)entrada["AddressId"];
            if (string.IsNullOrWhiteSpace(nombre))
                return Error("La dirección necesita un nombre.");
            if (ValidarLugar(llamada, (string)entrada["colony"]) is string falla)
                return Error(falla);
            lock (llamada.Datos.Candado)
            {
                var tabla = (JArray)llamada.Datos.Tabla("direcciones");
                var propias = tabla.Cast<JObject>().Where(d => (long)d["ProfileId"] == llamada.Usuario.ProfileId).ToList();
                JObject direccion = nueva ? null : propias.FirstOrDefault(d => (string)d["AddressId"] == id);
                if (!nueva && direccion == null)
                    return Error("La dirección no existe.");
                if (propias.Any(d => d != direccion && string.Equals((string)d["AddressNickName"], nombre.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Error($"Ya tienes una dirección llamada {nombre.Trim()}.");
                if (nueva)
                {
                    int siguiente = tabla.Select(d => (string)d["AddressId"]).Where(a => a.StartsWith($"A{llamada.Usuario.ProfileId}-"))
                        .Select(a => int.Parse(a.Substring(a.IndexOf('-') + 1))).DefaultIfEmpty(0).Max() + 1;
                    direccion = new JObject { ["ProfileId"] = llamada.Usuario.ProfileId, ["AddressId"] = $"A{llamada.Usuario.ProfileId}-{siguiente}" };
                    tabla.Add(direccion);
                }
                Copiar(entrada, direccion, camposDireccion);
                direccion["AddressNickName"] = nombre.Trim();
                return new { Output = new[] { new { Status = "success", Error = (string)null } } };
            }
        }

        // Billing data is keyed by the RFC: add refuses a known one, update needs it.
        static object GuardarFacturacion(Llamada llamada, bool nueva)
        {
            JObject entrada = llamada.Entrada;
            string rfc = ((string)entrada["rfcCode"])?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(rfc) || string.IsNullOrWhiteSpace((string)entrada["addressNickName"]))
                return Error("El RFC y la razón social son obligatorios.");
            if (ValidarLugar(llamada, (string)entrada["colony"]) is string falla)
                return Error(falla);
            lock (llamada.Datos.Candado)
            {
                var tabla = (JArray)llamada.Datos.Tabla("facturacion");
                JObject registro = tabla.Cast<JObject>().FirstOrDefault(r => (long)r["ProfileId"] == llamada.Usuario.ProfileId && (string)r["RfcCode"] == rfc);
                if (nueva && registro != null)
                    return Error($"El RFC {rfc} ya está registrado.");
                if (!nueva && registro == null)
                    return Error($"No tienes datos de facturación con el RFC {rfc}.");
                if (nueva)
                    tabla.Add(registro = new JObject { ["ProfileId"] = llamada.Usuario.ProfileId, ["RfcCode"] = rfc });
                Copiar(entrada, registro, camposFacturacion);
                return new { Output = new[] { new { Status = "success", Success = $"RFC {rfc} guardado.", Error = (string)null } } };
            }
        }

        static object Colonias(Llamada llamada)
        {
            string cp = (string)llamada.Entrada["postalCode"] ?? "";
            if (cp.Length != 5 || !cp.All(char.IsDigit))
                throw new Falla("El código postal debe tener cinco dígitos.");
            var colonias = llamada.Datos.Tabla("codigospostales").Where(c => (string)c["PostalCode"] == cp).ToList();
            if (colonias.Count == 0)
                throw new Falla($"No encontramos el código postal {cp}.");
            return new { Output = colonias };
        }

        // What the member bought: the goods of their orders less discounts.
        static object Ventas(Llamada llamada)
        {
            lock (llamada.Datos.Candado)
            {
                double total = llamada.Datos.Tabla("pedidos").Where(p => (long)p["ProfileId"] == llamada.Usuario.ProfileId)
                    .Sum(p => p["Lineas"].Sum(l => (double)l["Precio"] * (double)l["Cantidad"]) - ((double?)p["Descuento"] ?? 0));
                return new { TotalSales = total };
            }
        }

        // The store-credit account of the member's card: balance from the movements not voided, the last pageSize movements.
        static object Movimientos(Llamada llamada)
        {
            string tarjeta = (string)llamada.Entrada["cardNumber"];
            if (tarjeta != llamada.Usuario.MembershipNumber)
                throw new Falla("La tarjeta no corresponde a tu cuenta.");
            lock (llamada.Datos.Candado)
            {
                var cuenta = llamada.Datos.Tabla("saldos").FirstOrDefault(s => (string)s["MembershipNumber"] == tarjeta);
                var movimientos = cuenta?["Movimientos"].Cast<JObject>().ToList() ?? new List<JObject>();
                double saldo = CarritoCompra.Saldo(llamada.Datos, llamada.Usuario);
                return new
                {
                    CardSerialNumber = "S" + tarjeta,
                    CardNumber = tarjeta,
                    TenderAccount = new
                    {
                        AccountStatusCode = "Active",
                        TenderAccountID = "TA" + tarjeta,
                        Balance = new { Amount = saldo.ToString("F2", CultureInfo.InvariantCulture), Currency = (string)cuenta?["Currency"] ?? "MXN" },
                        TenderAccountActivityList = new
                        {
                            TenderAccountActivity = movimientos.OrderByDescending(m => (DateTime)m["ActivityDateTime"]).Take(Math.Max(0, (int?)llamada.Entrada["pageSize"] ?? 0)).ToList(),
                        },
                    },
                };
            }
        }
    }
}
