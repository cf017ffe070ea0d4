// Stands in for the three servers of the app's maker (auth "firewall", gateway, "sincronizador"), on 127.0.0.1 under
// the prefixes /firewall, /gw/ and /sincronizador/ (none a prefix of another), plus /media/ for catalogue PDFs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    public sealed class Servidor
    {
        readonly WebApplication app;

        public Datos Datos { get; }
        public int Puerto { get; }
        public string Firewall => $"http://127.0.0.1:{Puerto}/firewall";
        public string Sincronizador => $"http://127.0.0.1:{Puerto}/sincronizador/";
        public string Gateway => $"http://127.0.0.1:{Puerto}/gw/";

        Servidor(WebApplication app, Datos datos)
        {
            this.app = app;
            Datos = datos;
            Puerto = new Uri(app.Urls.First()).Port;
        }

        // Port 0 takes a free port (see Puerto). The data is read from data/ beside the assembly.
        public static Servidor Start(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            var datos = new Datos(Path.Combine(AppContext.BaseDirectory, "data"));
            ServidorFirewall.Mapear(app, datos);
            ServidorGateway.Mapear(app, datos);
            ServidorSincronizador.Mapear(app, datos);
            app.StartAsync().GetAwaiter().GetResult();
            return new Servidor(app, datos);
        }

        public void Stop()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("GARRINO_PORT"), out int p) ? p : 5080;
            var servidor = Start(port);
            Console.WriteLine($"Garrino server: firewall {servidor.Firewall}, gateway {servidor.Gateway}, sincronizador {servidor.Sincronizador}");
            servidor.app.WaitForShutdown();
        }
    }

    // A refusal the app shows: it travels as HTTP 206 (the app's Warning) with the text in "message".
    public class Falla : Exception
    {
        public Falla(string mensaje) : base(mensaje) { }
    }

    // The app's envelopes: {"Token": JWE(payload)} in; {"token": JWE(payload)} out, or {"token": JWE({"data": JWE(payload)})}.
    public static class Sobre
    {
        public static async Task<JObject> Leer(HttpRequest peticion)
        {
            string cuerpo = await new StreamReader(peticion.Body).ReadToEndAsync();
            try
            {
                string token = string.IsNullOrWhiteSpace(cuerpo) ? null : (string)JObject.Parse(cuerpo)["Token"];
                return token == null ? new JObject() : JObject.Parse(Jwe.Decode(token));
            }
            catch (Exception)
            {
                throw new Falla("La solicitud no se pudo leer.");
            }
        }

        public static IResult Respuesta(object payload, bool doble = false)
        {
            string texto = JsonConvert.SerializeObject(payload);
            string token = doble ? Jwe.Encode(JsonConvert.SerializeObject(new { data = Jwe.Encode(texto) })) : Jwe.Encode(texto);
            return Results.Text(JsonConvert.SerializeObject(new { token }), "application/json");
        }

        public static IResult Rechazo(string mensaje) =>
            Results.Text(JsonConvert.SerializeObject(new { token = "", message = mensaje }), "application/json", null, 206);

        // Runs a handler; a Falla it throws becomes the refusal.
        public static async Task<IResult> Atender(Func<Task<IResult>> manejador)
        {
            try
            {
                return await manejador();
            }
            catch (Falla falla)
            {
                return Rechazo(falla.Message);
            }
        }
    }
}
