// Stands in for the maker's "sincronizador": which records of a bucket changed since a version, and those records
// (plain JSON both ways); also serves each catalogue's PDF, made from its pages.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    /// <summary>
    /// Mapear registers three routes that all read the shared Datos. The sync route returns the
    /// bucket's current version and its changed ids joined by '|'; an unknown bucket gets status
    /// 206 with the asked version and no changes. The records route trims the '|'-separated ids,
    /// drops blanks and, for bucket 3, makes each Url absolute on the requesting host. The PDF
    /// route lists a catalogue's products by ascending page, and Pdf records each object's offset
    /// for the xref table.
    /// </summary>
    public static class ServidorSincronizador
    {
        public static void Mapear(WebApplication app, Datos datos)
        {
            app.MapGet("/sincronizador/sincronizar", (int bucketId, int version) =>
            {
                int paginacion = (int)datos.Ajustes["Paginacion"];
                if (!datos.ExisteBucket(bucketId))
                    return Json(new { Version = version, BucketId = bucketId, Cambios = "", Paginacion = paginacion, Mensaje = "El bucket no existe." }, 206);
                var (actual, cambios) = datos.Cambios(bucketId, version);
                return Json(new { Version = actual, BucketId = bucketId, Cambios = string.Join("|", cambios), Paginacion = paginacion, Mensaje = $"{cambios.Count} registros cambiaron." });
            });

            app.MapPost("/sincronizador/registros", async (HttpRequest peticion) =>
            {
                JObject entrada = JObject.Parse(await new StreamReader(peticion.Body).ReadToEndAsync());
                int bucketId = (int)entrada["BucketId"];
                if (!datos.ExisteBucket(bucketId))
                    return Json(new object[0], 206);
                var ids = ((string)entrada["RegistrosId"] ?? "").Split('|').Select(id => id.Trim()).Where(id => id != "");
                var registros = datos.Registros(bucketId, ids);
                // Catalogue PDFs are served here: their relative Url becomes an address of this server.
                if (bucketId == 3)
                    registros.ForEach(r => r["Url"] = $"{peticion.Scheme}://{peticion.Host}/{r["Url"]}");
                return Json(registros);
            });

            app.MapGet("/media/catalogos/{id:long}.pdf", (long id) =>
            {
                var catalogo = datos.Tabla("catalogos").FirstOrDefault(c => (long)c["CatalogId"] == id);
                if (catalogo == null)
                    return Results.NotFound();
                var productos = datos.Tabla("productos");
                var lineas = new List<string> { (string)catalogo["CatalogName"], "" };
                foreach (var pagina in datos.Tabla("productoporcatalogo").Where(p => (long)p["CatalogId"] == id).GroupBy(p => (int)p["Page"]).OrderBy(g => g.Key))
                {
                    lineas.Add($"Página {pagina.Key}");
                    foreach (var p in pagina)
                    {
                        var producto = productos.FirstOrDefault(x => (long)x["Id"] == (long)p["ProductId"]);
                        if (producto != null)
                            lineas.Add($"    {producto["Nombre"]} ({producto["Codigo"]})  ${(decimal)producto["PrecioRegular"]:0.00}");
                    }
                }
                return Results.Bytes(Pdf(lineas), "application/pdf");
            });
        }

        static IResult Json(object valor, int estado = 200) => Results.Text(JsonConvert.SerializeObject(valor), "application/json", null, estado);

        // A one-page PDF with the lines in Helvetica.
        static byte[] Pdf(List<string> lineas)
        {
            string texto = "BT /F1 12 Tf 50 790 Td 16 TL\n" + string.Concat(lineas.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n")) + "ET";
            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {texto.Length} >>\nstream\n{texto}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posiciones = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
            posiciones.ForEach(p => pdf.Append($"{p:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
