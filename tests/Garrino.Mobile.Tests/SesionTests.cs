using System.Threading.Tasks;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // Sign-in, sign-up, password and sync credentials through the app's controllers against the server.
    [Collection("Servidor")]
    public class SesionTests
    {
        readonly ServidorFixture fixture;

        public SesionTests(ServidorFixture fixture) => this.fixture = fixture;

        static Task<(RequestStatusEnum Estado, string Mensaje)> Entrar(string cuenta, string clave) =>
            Llamar(cb => SessionController.SignInWithCredentials(cuenta, clave, "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));

        [Fact]
        public async Task EntrarConLaClaveCorrectaGuardaLaSesion()
        {
            await Sincronizar(4, BranchController.Sincronizar);
            SessionController.SignOut();

            var (estado, mensaje) = await Entrar("ana.lopez@correo.example", "Garrino2024");

            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Null(mensaje);
            var sesion = UserSessionController.GetLocalData();
            Assert.Equal("700100200301", sesion.MembershipNumber);
            Assert.False(string.IsNullOrEmpty(sesion.A));
            Assert.True(sesion.PrimeraCompraRealizada);
            Assert.Equal("Garrino Centro", sesion.DefaultBranch.Nombre);
            Assert.Equal(fixture.Servidor.Gateway, Remote.ServerGateway);
            Assert.Equal(Remote.ServerGateway, UserPreferencesController.GetLocalData().PreferedServer);
        }

        [Fact]
        public async Task EntrarConClaveIncorrectaOVaciaNoGuardaSesion()
        {
            SessionController.SignOut();

            var (estado, mensaje) = await Entrar("ana.lopez@correo.example", "otra");
            Assert.Equal(RequestStatusEnum.Warning, estado);
            Assert.Equal("El correo electrónico o la contraseña son incorrectos.", mensaje);

            (estado, mensaje) = await Entrar("ana.lopez@correo.example", "");
            Assert.Equal(RequestStatusEnum.Warning, estado);
            Assert.Equal("La contraseña no debe estar vacía", mensaje);
            Assert.Null(UserSessionController.GetLocalData());
        }

        [Fact]
        public async Task RegistrarseYLuegoEntrar()
        {
            SessionController.SignOut();
            var nuevo = new UserSessionController { Email = "carla.mendez@correo.example", Phone = "8110001111", FirstName = "Carla", LastName = "Méndez", MiddleName = "Soto" };

            var (estado, _) = await Llamar(cb => nuevo.SignUpWithPassword("Nueva#2024", "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Equal("Méndez Soto Carla", UserSessionController.GetLocalData().FullName);
            Assert.False(UserSessionController.GetLocalData().PrimeraCompraRealizada);

            SessionController.SignOut();
            (estado, _) = await Entrar("carla.mendez@correo.example", "Nueva#2024");
            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Equal("carla.mendez@correo.example", UserSessionController.GetLocalData().Login);

            (estado, _) = await Llamar(cb => nuevo.SignUpWithPassword("Nueva#2024", "fcm-prueba", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Warning, estado);
        }

        [Fact]
        public async Task RecuperarYCambiarLaClave()
        {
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

            Assert.Equal(RequestStatusEnum.Warning, (await Entrar("bruno.garza@correo.example", "Zapatos#1")).Estado);
            Assert.Equal(RequestStatusEnum.Success, (await Entrar("bruno.garza@correo.example", "Tacones#2")).Estado);
            await Llamar(cb => PasswordController.ChangeRemote(usuario, "bruno.garza@correo.example", "Tacones#2", "Zapatos#1", "Zapatos#1", (s, m) => cb(s, m)));
        }

        [Fact]
        public async Task CerrarSesionYEliminarLaCuenta()
        {
            SessionController.SignOut();
            var nuevo = new UserSessionController { Email = "dario.luna@correo.example", Phone = "8110002222", FirstName = "Darío" };
            await Llamar(cb => nuevo.SignUpWithPassword("Dario#2024", "", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Success, (await Llamar(cb => FuncionalityRegistryController.GetFuncionalityRegistry(2, (s, m) => cb(s, m)))).Estado);

            Assert.Equal(RequestStatusEnum.Success, (await Llamar(cb => SessionController.SignOutRemote("dario.luna@correo.example", (s, m) => cb(s, m)))).Estado);
            Assert.Equal(RequestStatusEnum.Warning, (await Llamar(cb => SessionController.SignOutRemote("dario.luna@correo.example", (s, m) => cb(s, m)))).Estado);

            await Entrar("dario.luna@correo.example", "Dario#2024");
            string membresia = UserSessionController.GetLocalData().MembershipNumber;
            var (estado, _) = await Llamar(cb => SessionController.DeleteAccountRemote("dario.luna@correo.example", "Dario#2024", SistemaOperativoEnum.Android, "", membresia, (s, m) => cb(s, m)));
            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Equal(RequestStatusEnum.Warning, (await Entrar("dario.luna@correo.example", "Dario#2024")).Estado);
        }

        [Fact]
        public async Task LasCredencialesDeSincronizacionQuedanPuestas()
        {
            var (estado, _) = await Llamar(cb => GatewayController.GetRemoteCredenciales((s, m) => cb(s, m)));

            Assert.Equal(RequestStatusEnum.Success, estado);
            Assert.Equal((string)fixture.Servidor.Datos.Ajustes["CredencialesSync"]["Usuario"], DatabaseManager.User);
            Assert.Equal((string)fixture.Servidor.Datos.Ajustes["CredencialesSync"]["Clave"], DatabaseManager.Codigo);
        }
    }
}
