/*
 * Drives start-up through LauncherActivity on the simulated phone: a normal sign-in with the full
 * sync, wrong and empty passwords, the offline demo account, a restart with a stored session, and
 * the about screen. Sign-in and boot run the real controllers against the in-process server. The
 * local session, Remote settings and sync events are therefore the state these tests read and then
 * restore. Static switches such as Remote.Instance.UseLocalDemo and environment variables are put
 * back in finally because the Servidor collection shares them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // The start through the launcher on the Device, against the server in-process.
    [Collection("Servidor")]
    public class StartTests
    {
        readonly ServidorFixture fixture;

        public StartTests(ServidorFixture fixture) => this.fixture = fixture;

        [Fact]
        public void SignInReachesNavigationAndTheSyncFillsTheProducts()
        {
            // The handler may run on sync threads, so the set is locked; sender carries the bucket
            // number.
            var buckets = new HashSet<int>();
            EventHandler done = (sender, e) => { lock (buckets) buckets.Add((int)sender); };
            Sincronizador.BucketSincronizado += done;
            try
            {
                var phone = Entrar("ana.lopez@correo.example", "Garrino2024");

                Assert.IsType<NavigationActivity>(phone.Activity);
                // All eight buckets must have reported by the time sign-in returns.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new SortedSet<int>(buckets));
                Assert.Equal("Zapatilla Alessa", ProductController.GetLocalDataForId(158642)?.Nombre);
                // The gateway that answered is stored as the preferred server.
                Assert.Equal(fixture.Servidor.Gateway, UserPreferencesController.GetLocalData().PreferedServer);
            }
            finally
            {
                Sincronizador.BucketSincronizado -= done;
            }
        }

        [Fact]
        public void WrongOrEmptyPasswordShowsTheMessageAndStays()
        {
            var phone = Entrar("ana.lopez@correo.example", "otra");

            Assert.IsType<LauncherActivity>(phone.Activity);
            Assert.Contains("messageTextView TextView \"El correo electrónico o la contraseña son incorrectos.\"", phone.Screen());
            // A failed sign-in stores no session.
            Assert.Null(UserSessionController.GetLocalData());

            // Typing nothing leaves the password field empty for the second attempt.
            Hacer(phone, "type passwordEditText", "click signInButton");
            Assert.IsType<LauncherActivity>(phone.Activity);
            Assert.Contains("messageTextView TextView \"La contraseña no debe estar vacía\"", phone.Screen());
        }

        [Fact]
        public void DemoAccountSignsInWithoutTheServer()
        {
            // Kept so it can be restored in finally.
            var firewall = Environment.GetEnvironmentVariable("BITVISE_KEY");
            // Nothing listens there.
            Environment.SetEnvironmentVariable("BITVISE_KEY", Convert.ToBase64String(Encoding.UTF8.GetBytes("http://127.0.0.1:1/firewall")));
            try
            {
                var phone = Entrar("tester@demo.example", "Imp12345");

                Assert.IsType<NavigationActivity>(phone.Activity);
                Assert.True(Remote.Instance.UseLocalDemo);
                Assert.True(UserSessionController.GetLocalData().IsLocalTester);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BITVISE_KEY", firewall);
                // UseLocalDemo and the session are static state, so they are reset along with the
                // variable.
                Remote.Instance.UseLocalDemo = false;
                SessionController.SignOut();
            }
        }

        [Fact]
        public void RestartWithAStoredSessionReachesNavigationWithoutAsking()
        {
            var phone = Entrar("ana.lopez@correo.example", "Garrino2024");
            var token = UserSessionController.GetLocalData().A;
            // Cleared so the assertion below shows that Boot resolved the gateway again.
            Remote.ServerGateway = null;

            phone.Boot();
            // The sign-in form never appears.
            Assert.DoesNotContain("accountEditText", phone.Screen());
            Assert.True(phone.Wait());

            Assert.IsType<NavigationActivity>(phone.Activity);
            Assert.Equal(fixture.Servidor.Gateway, Remote.ServerGateway);
            // The stored A value is replaced during the restart.
            Assert.NotEqual(token, UserSessionController.GetLocalData().A);
        }

        [Fact]
        public void AboutShowsTheAppsVersion()
        {
            var phone = Entrar("ana.lopez@correo.example", "Garrino2024");

            phone.Click("aboutMenuItem");

            // The screen dump shows the version text with its newlines escaped.
            Assert.Contains("VersionTextView TextView \"Garrino\\n\\nv1.0 (1) \\nUID1001\"", phone.Screen());
        }
    }
}
