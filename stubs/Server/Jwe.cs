// Stands in for the maker's servers' JWE layer: opens and makes the envelopes with the app's key pair (key.p12).
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jose;

namespace Garrino.Mobile.Server
{
    public static class Jwe
    {
        static readonly X509Certificate2 certificado = Cargar();

        static X509Certificate2 Cargar()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("key.p12"))
            using (var memoria = new MemoryStream())
            {
                stream.CopyTo(memoria);
                return X509CertificateLoader.LoadPkcs12(memoria.ToArray(), "CERTIFICATE_PASSWORD", X509KeyStorageFlags.Exportable);
            }
        }

        public static string Encode(string texto)
        {
            using (RSA clave = certificado.GetRSAPublicKey())
                return JWT.Encode(texto, clave, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
        }

        public static string Decode(string token)
        {
            using (RSA clave = certificado.GetRSAPrivateKey())
                return JWT.Decode(token, clave, JweAlgorithm.RSA_OAEP, JweEncryption.A256CBC_HS512);
        }
    }
}
