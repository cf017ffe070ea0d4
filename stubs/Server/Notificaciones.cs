// Stands in for the maker's gateway notification addresses (GET, no body, single envelope): the member's notifications
// page by page, the unread count, and one notification's detail, which also marks it read (the app's "read" sends the same request).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public static class Notificaciones
    {
        [ModuleInitializer]
        internal static void Registrar()
        {
            ServidorGateway.Areas.Add((app, datos) =>
            {
                app.MapGet("/gw/notificacion", (HttpRequest peticion) => Atender(datos, peticion, Pagina));
                app.MapGet("/gw/notificacion/pendientes", (HttpRequest peticion) => Atender(datos, peticion, Pendientes));
                app.MapGet("/gw/notificacion/{id:long}", (HttpRequest peticion, long id) => Atender(datos, peticion, llamada => Leer(llamada, id)));
            });
        }

        static Task<IResult> Atender(Datos datos, HttpRequest peticion, Func<Llamada, object> servicio) => Sobre.Atender(() =>
        {
            var llamada = ServidorGateway.Identificar(datos, peticion);
            llamada.Entrada = new JObject(peticion.Query.Select(q => new JProperty(q.Key, q.Value.ToString())));
            lock (datos.Candado)
                return Task.FromResult(Sobre.Respuesta(servicio(llamada)));
        });

        // The session's member's notifications, newest first; NoMembresia must be that member's.
        static List<JObject> DelSocio(Llamada llamada)
        {
            if ((string)llamada.Entrada["NoMembresia"] != llamada.Usuario.MembershipNumber)
                throw new Falla("El número de membresía no corresponde a tu cuenta.");
            return llamada.Datos.Tabla("notificaciones").Cast<JObject>()
                .Where(n => (string)n["MembershipNumber"] == llamada.Usuario.MembershipNumber)
                .OrderByDescending(n => (DateTime)n["FechaCreacion"]).ToList();
        }

        static JObject Copia(JObject notificacion)
        {
            var copia = (JObject)notificacion.DeepClone();
            copia.Remove("MembershipNumber");
            return copia;
        }

        static object Pagina(Llamada llamada)
        {
            var lista = DelSocio(llamada);
            if (!int.TryParse((string)llamada.Entrada["startIndex"], out int inicio) || inicio < 0
                || !int.TryParse((string)llamada.Entrada["howMany"], out int cuantas) || cuantas <= 0)
                throw new Falla("La página solicitada no es válida.");
            var pagina = lista.Skip(inicio).Take(cuantas).Select(Copia).ToList();
            return new { Total = lista.Count, StartIndex = inicio, NextIndex = inicio + pagina.Count, HowMany = pagina.Count, Notificaciones = pagina };
        }

        static object Pendientes(Llamada llamada) => new { Total = DelSocio(llamada).Count(n => !(bool)n["Leida"]) };

        static object Leer(Llamada llamada, long id)
        {
            var notificacion = llamada.Datos.Tabla("notificaciones").Cast<JObject>()
                .FirstOrDefault(n => (long)n["NotificacionId"] == id && (string)n["MembershipNumber"] == llamada.Usuario.MembershipNumber)
                ?? throw new Falla("La notificación no existe.");
            notificacion["Leida"] = true;
            return new { Notificacion = Copia(notificacion) };
        }
    }
}
