// Stands in for the maker's auth "firewall": sign-in, sign-up, password recovery and change, log out, sync credentials.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public static class ServidorFirewall
    {
        public static void Mapear(WebApplication app, Datos datos)
        {
            RouteGroupBuilder auth = app.MapGroup("/firewall/api/auth");

            auth.MapPost("/conectar", (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject entrada = await Sobre.Leer(peticion);
                Usuario usuario = datos.BuscarUsuario((string)entrada["Cuenta"]);
                if (usuario == null || usuario.Password != (string)entrada["Clave"])
                    throw new Falla("El correo electrónico o la contraseña son incorrectos.");
                lock (datos.Candado)
                {
                    usuario.Fcm = (string)entrada["FCM"] ?? usuario.Fcm;
                    usuario.Plataforma = (string)entrada["Plataforma"];
                }
                Sesion sesion = datos.AbrirSesion(usuario);
                string gateway = $"{peticion.Scheme}://{peticion.Host}/gw/";
                return Sobre.Respuesta(new
                {
                    Perfil = Perfil(datos, usuario),
                    Sesion = new { sesion.SesionId, sesion.UsuarioId, sesion.Token },
                    AOT = Jwe.Encode(JsonConvert.SerializeObject(new { Valor = gateway })),
                    Bearer = sesion.Token,
                });
            }));

            auth.MapPost("/registro", (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject entrada = await Sobre.Leer(peticion);
                string correo = ((string)entrada["Email"])?.Trim(), clave = (string)entrada["Clave"];
                if (string.IsNullOrEmpty(correo) || !correo.Contains('@'))
                    throw new Falla("El correo electrónico no es válido.");
                if (string.IsNullOrEmpty(clave) || clave != (string)entrada["ClaveConfirmacion"])
                    throw new Falla("La contraseña y su confirmación no coinciden.");
                if (datos.BuscarUsuario(correo) != null)
                    throw new Falla("Ya existe una cuenta con ese correo electrónico.");
                Usuario usuario = datos.Registrar(new Usuario
                {
                    Email = correo,
                    Phone = (string)entrada["Telefono"],
                    Password = clave,
                    FirstName = (string)entrada["Nombre"],
                    LastName = (string)entrada["ApellidoPaterno"],
                    MiddleName = (string)entrada["ApellidoMaterno"],
                    Fcm = (string)entrada["FCM"],
                    Plataforma = (string)entrada["Plataforma"],
                });
                return Sobre.Respuesta(new { Status = "success", usuario.UserId, NoMembresia = usuario.MembershipNumber });
            }));

            // One address, two jobs: {"correo"} asks for a recovery; {"cuenta","usuarioid","claveanterior","clavenueva"} changes the password.
            auth.MapPost("/recuperar", (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject entrada = await Sobre.Leer(peticion);
                if (entrada["correo"] != null)
                {
                    string correo = (string)entrada["correo"];
                    Usuario buscado = datos.BuscarUsuario(correo);
                    if (buscado == null || !string.Equals(buscado.Email, correo, StringComparison.OrdinalIgnoreCase))
                        throw new Falla("No encontramos una cuenta con ese correo electrónico.");
                    lock (datos.Candado)
                        datos.Recuperaciones.Add((buscado.Email, DateTime.Now));
                    Console.WriteLine($"[firewall] Password recovery sent to {buscado.Email}");
                    return Sobre.Respuesta(new { status = "success" });
                }
                Usuario usuario = datos.BuscarUsuario((string)entrada["cuenta"]);
                if (usuario == null || usuario.UserId.ToString() != (string)entrada["usuarioid"])
                    throw new Falla("La cuenta no es válida.");
                if (usuario.Password != (string)entrada["claveanterior"])
                    throw new Falla("La contraseña actual es incorrecta.");
                if (string.IsNullOrEmpty((string)entrada["clavenueva"]))
                    throw new Falla("La nueva contraseña no debe estar vacía.");
                lock (datos.Candado)
                    usuario.Password = (string)entrada["clavenueva"];
                return Sobre.Respuesta(new { usuario.UserId, usuario.Email });
            }));

            auth.MapPost("/logout", (HttpRequest peticion) => Sobre.Atender(async () =>
            {
                JObject entrada = await Sobre.Leer(peticion);
                lock (datos.Candado)
                {
                    if (!datos.Sesiones.Remove((string)entrada["Token"] ?? ""))
                        throw new Falla("La sesión no existe.");
                }
                return Sobre.Respuesta(new { Status = "success" });
            }));

            // Credentials of the document-sync service, from ajustes.json.
            auth.MapGet("/sync", () => Sobre.Respuesta(datos.Ajustes["CredencialesSync"]));
        }

        static object Perfil(Datos datos, Usuario usuario)
        {
            var tienda = datos.Tabla("tiendas").FirstOrDefault(t => (long)t["LocationId"] == usuario.DefaultStoreId);
            return new
            {
                usuario.ProfileId,
                Login = usuario.Email,
                usuario.CustomerId,
                usuario.FirstName,
                usuario.MiddleName,
                usuario.LastName,
                usuario.MembershipNumber,
                usuario.MembershipLevel,
                usuario.DiscountPercentage,
                FirstPurchaseCompleted = datos.HaComprado(usuario),
                usuario.MigratedCustomers,
                DefaultStore = tienda == null ? null : new { Name = (string)tienda["Name"] },
            };
        }
    }
}
