// Stands in for the maker's gateway: the shared "gateway" endpoint that dispatches on the enveloped "path",
// plus the gateway's own addresses (funcionality registry, delete account).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    // One gateway call: who makes it (from XAUTH), with which session token, and its data.
    public class Llamada
    {
        public Datos Datos { get; set; }
        public Usuario Usuario { get; set; }
        public string Token { get; set; }
        public JObject Entrada { get; set; }
    }

    public static class ServidorGateway
    {
        // The shared endpoint's services by lower-cased path; each returns the reply payload or throws Falla.
        public static readonly Dictionary<string, Func<Llamada, object>> Rutas = new Dictionary<string, Func<Llamada, object>>
        {
            { "logout", CerrarSesion },
        };

        // Each area's file adds its services to Rutas and its own addresses here, from a [ModuleInitializer].
        public static readonly List<Action<WebApplication, Datos>> Areas = new List<Action<WebApplication, Datos>>();

        public static void Mapear(WebApplication app, Datos datos)
        {
            app.MapPost("/gw/gateway", (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject sobre = await Sobre.Leer(peticion);
                string path = (string)sobre["path"] ?? "";
                if (!Rutas.TryGetValue(path, out var ruta))
                    throw new Falla($"El servicio {path} no existe.");
                var llamada = Identificar(datos, peticion);
                llamada.Entrada = JToken.Parse((string)sobre["data"] ?? "{}") as JObject ?? new JObject();
                return Sobre.Respuesta(ruta(llamada), doble: true);
            }));

            // Comes with no XAUTH: only records that the feature was used.
            app.MapGet("/gw/gateway/funcionalityregistry/{id:int}", (int id) =>
            {
                lock (datos.Candado)
                {
                    datos.FuncionalidadesUsadas.Add((id, DateTime.Now));
                    return Sobre.Respuesta(new { Funcionalidad = id, Usos = datos.FuncionalidadesUsadas.Count(f => f.Funcionalidad == id) });
                }
            });

            Mapear(app, datos, "/gw/gateway/deleteAccount", EliminarCuenta);
            Areas.ForEach(area => area(app, datos));
        }

        // A gateway address of its own (GW + "..."): single envelope unless doble, session required.
        public static void Mapear(WebApplication app, Datos datos, string ruta, Func<Llamada, object> servicio, bool doble = false)
        {
            app.MapPost(ruta, (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject entrada = await Sobre.Leer(peticion);
                var llamada = Identificar(datos, peticion);
                llamada.Entrada = entrada;
                return Sobre.Respuesta(servicio(llamada), doble);
            }));
        }

        public static Llamada Identificar(Datos datos, HttpRequest peticion)
        {
            string token = peticion.Headers["XAUTH"].ToString();
            Usuario usuario = datos.UsuarioDeSesion(token);
            if (usuario == null)
                throw new Falla("Tu sesión ha terminado. Inicia sesión nuevamente.");
            return new Llamada { Datos = datos, Usuario = usuario, Token = token };
        }

        static object CerrarSesion(Llamada llamada)
        {
            string login = (string)llamada.Entrada["login"];
            if (!string.IsNullOrEmpty(login) && llamada.Datos.BuscarUsuario(login) != llamada.Usuario)
                return new { Status = "error", Error = "La sesión no pertenece a esta cuenta." };
            lock (llamada.Datos.Candado)
                llamada.Datos.Sesiones.Remove(llamada.Token);
            return new { Status = "success" };
        }

        static object EliminarCuenta(Llamada llamada)
        {
            JObject entrada = llamada.Entrada;
            Usuario usuario = llamada.Usuario;
            if (llamada.Datos.BuscarUsuario((string)entrada["Cuenta"]) != usuario || usuario.Password != (string)entrada["Clave"])
                throw new Falla("La cuenta o la contraseña son incorrectas.");
            if (!string.IsNullOrEmpty((string)entrada["NoMembresia"]) && (string)entrada["NoMembresia"] != usuario.MembershipNumber)
                throw new Falla("El número de membresía no corresponde a la cuenta.");
            llamada.Datos.Eliminar(usuario);
            return new { Data = $"La cuenta {usuario.Email} ha sido eliminada." };
        }
    }
}
