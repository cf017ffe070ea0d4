/*
 * Runs sign-up, sign-in, password recovery and password change through the app's controllers
 * against the shared server, without the phone UI. Llamar turns each controller's (status,
 * message) callback into an awaitable tuple, and Entrar wraps SignInWithCredentials the same way.
 * Tests sign out first wherever a stored session would change the outcome. The password test puts
 * the original password back at its end because other tests sign in with it.
 */
using System.Threading.Tasks;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // Sign-up, password recovery and change through the app's controllers against the server.
    [Collection("Servidor")]
    public class SesionTests
    {
        static Task<(RequestStatusEnum Estado, string Mensaje)> Entrar(string cuenta, string clave) =>
            Llamar(cb => SessionController.SignInWithCredentials(cuenta, clave, "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));

        [Fact]
        public async Task RegistrarseYLuegoEntrar()
        {
            SessionController.SignOut();
            // A new email, so the first sign-up succeeds and the repeat at the end hits the
            // duplicate case.
            var nuevo = new UserSessionController { Email = "carla.mendez@correo.example", Phone = "8110001111", FirstName = "Carla", LastName = "Méndez", MiddleName = "Soto" };

            var (estado, _) = await Llamar(cb => nuevo.SignUpWithPassword("Nueva#2024", "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Success, estado);
            // FullName is built in the order last name, middle name, first name.
            Assert.Equal("Méndez Soto Carla", UserSessionController.GetLocalData().FullName);
            Assert.False(UserSessionController.GetLocalData().PrimeraCompraRealizada);

            SessionController.SignOut();
            (estado, _) = await Entrar("carla.mendez@correo.example", "Nueva#2024");
            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Equal("carla.mendez@correo.example", UserSessionController.GetLocalData().Login);

            (estado, _) = await Llamar(cb => nuevo.SignUpWithPassword("Nueva#2024", "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            // Signing up again with the same email returns Warning.
            Assert.Equal(RequestStatusEnum.Warning, estado);
        }

        [Fact]
        public void LasPreferenciasGuardadasDosVecesQuedanEnUnaFila()
        {
            // Starts from an empty table so the row count reflects only these two saves.
            UserPreferencesController.DeleteAllLocalData();
            var preferencias = UserPreferencesController.GetLocalData();
            preferencias.PreferedServer = Remote.ServerGateway;
            preferencias.SaveLocal();
            preferencias.SaveLocal();
            // The second SaveLocal updates the existing row instead of inserting another.
            Assert.Equal(1, Local.Instance.Table<UserPreferencesController>().Count());
        }

        [Fact]
        public async Task RecuperarYCambiarLaClave()
        {
            // Parameters are synced first so the expected success message exists locally.
            await Sincronizar(6, ParametroController.Sincronizar);
            var (estado, mensaje) = await Llamar(cb => PasswordController.RecoverRemote("bruno.garza@correo.example", (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.NotEmpty(mensaje);
            Assert.Equal(ParametroController.GetParametroValor("MensajeExitoRecuperarPassword"), mensaje);
            (estado, _) = await Llamar(cb => PasswordController.RecoverRemote("nadie@correo.example", (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Warning, estado);

            SessionController.SignOut();
            await Entrar("bruno.garza@correo.example", "Zapatos#1");
            int usuario = (int)UserSessionController.GetLocalData().UserId;
            (estado, mensaje) = await Llamar(cb => PasswordController.ChangeRemote(usuario, "bruno.garza@correo.example", "mala", "Tacones#2", "Tacones#2", (s, m) => cb(s, m)));
            Assert.Equal((RequestStatusEnum.Warning, "La contraseña actual es incorrecta."), (estado, mensaje));
            (estado, mensaje) = await Llamar(cb => PasswordController.ChangeRemote(usuario, "bruno.garza@correo.example", "Zapatos#1", "Tacones#2", "Tacones#2", (s, m) => cb(s, m)));
            Assert.Equal((RequestStatusEnum.Success, "La contraseña ha sido cambiada."), (estado, mensaje));

            // After the change, only the new password signs in.
            Assert.Equal(RequestStatusEnum.Warning, (await Entrar("bruno.garza@correo.example", "Zapatos#1")).Estado);
            Assert.Equal(RequestStatusEnum.Success, (await Entrar("bruno.garza@correo.example", "Tacones#2")).Estado);
            // Changes the password back without asserting, so other tests that sign in with the
            // original one still work.
            await Llamar(cb => PasswordController.ChangeRemote(usuario, "bruno.garza@correo.example", "Tacones#2", "Zapatos#1", "Zapatos#1", (s, m) => cb(s, m)));
        }
    }
}
