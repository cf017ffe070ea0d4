using System;
using System.Text;
using System.Threading.Tasks;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Server;
using Xunit;

namespace Garrino.Mobile.Tests
{
    // The server in-process on a free port and the app's settings pointed at it (AppEnvironment gives the data folder).
    public class ServidorFixture : IDisposable
    {
        public Servidor Servidor { get; }

        public ServidorFixture()
        {
            Servidor = Servidor.Start(0);
            Environment.SetEnvironmentVariable("BITVISE_KEY", Convert.ToBase64String(Encoding.UTF8.GetBytes(Servidor.Firewall)));
            Environment.SetEnvironmentVariable("BITVISE_KEY4", Convert.ToBase64String(Encoding.UTF8.GetBytes(Servidor.Sincronizador)));
            BucketController.InicializarBucket();
            BucketRegistroController.InicializarBucket();
        }

        public void Dispose()
        {
            Servidor.Stop();
        }

        // Signs in on the launcher as a person does and, given a tab, opens it.
        public static Phone Entrar(string cuenta, string clave, string pestana = null)
        {
            SessionController.SignOut();
            var phone = new Phone(typeof(LauncherActivity).Assembly);
            phone.Boot();
            Assert.True(phone.Wait());
            phone.Type("accountEditText", cuenta);
            phone.Type("passwordEditText", clave);
            phone.Click("signInButton");
            Assert.True(phone.Wait());
            if (pestana != null)
            {
                phone.Click(pestana);
                Assert.True(phone.Wait());
            }
            return phone;
        }

        // Waits for an app call that reports (status, message) through its callback.
        public static async Task<(RequestStatusEnum Estado, string Mensaje)> Llamar(Action<Action<RequestStatusEnum, string>> llamada)
        {
            var respuesta = new TaskCompletionSource<(RequestStatusEnum, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            llamada((estado, mensaje) => respuesta.TrySetResult((estado, mensaje)));
            return await respuesta.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        // Runs a controller's Sincronizar and waits until the Sincronizador reports its bucket done.
        public static async Task Sincronizar(int bucketId, Action sincronizar)
        {
            var listo = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler terminado = (sender, e) => { if ((int)sender == bucketId) listo.TrySetResult(); };
            Sincronizador.BucketSincronizado += terminado;
            try
            {
                sincronizar();
                await listo.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                Sincronizador.BucketSincronizado -= terminado;
            }
        }
    }

    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture> { }
}
