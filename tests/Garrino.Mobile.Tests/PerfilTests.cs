/*
 * Drives the profile tab on a simulated phone against the in-process server, checking what the
 * member sees and what ends up in the server's tables or the local session. Tests seed members and
 * store-credit movements straight into the shared Datos, sign in with Perfil, then act through
 * Pulsar and Llenar, which wait for pending work before the screen is read. Some tests call
 * controllers directly through Llamar to check amount parsing and the level arithmetic without the
 * screen.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Device;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Garrino.Mobile.Droid;
using Garrino.Mobile.Server;
using Newtonsoft.Json.Linq;
using Xunit;
using static Garrino.Mobile.Tests.ServidorFixture;

namespace Garrino.Mobile.Tests
{
    // The profile tab on the Device: member data, store credit, addresses, billing data, store, photo, sign-out and deletion.
    [Collection("Servidor")]
    public class PerfilTests
    {
        readonly ServidorFixture fixture;

        public PerfilTests(ServidorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Shortcut to the server's shared tables, which the tests read and write directly.
        /// </summary>
        Datos Datos => fixture.Servidor.Datos;

        // A Platinum member whose card has three movements and a voided one.
        Usuario SocioConSaldo()
        {
            var socio = fixture.Socio();
            // Level and percentage are set on the member before signing in, and the profile must
            // then show the Platinum badge and 10%.
            socio.MembershipLevel = "Platinum";
            socio.DiscountPercentage = 10;
            // Builds one movement as single-quoted JSON, which JObject.Parse accepts; amounts and
            // dates are strings, and amounts use a dot as the decimal separator.
            string M(string tipo, string monto, string fecha, string anulado = "false") =>
                $"{{'TransactionType':'{tipo}','ActivityAmount':'{monto}','ActivityDateTime':'{fecha}','VoidFlag':'{anulado}'}}";
            // The lock on Datos.Candado keeps this add from racing with the server reading the
            // same table.
            lock (Datos.Candado)
                ((JArray)Datos.Tabla("saldos")).Add(JObject.Parse($"{{'MembershipNumber':'{socio.MembershipNumber}','Movimientos':[" +
                    $"{M("Recharge", "500.00", "2024-06-02")},{M("Redemption", "150.00", "2024-07-10")},{M("Recharge", "80.00", "2024-07-12", "true")},{M("Recharge", "250.50", "2024-09-20")}]}}"));
            return socio;
        }

        // Signs in on the launcher and opens the profile tab.
        static Phone Perfil(string cuenta, string clave) => Entrar(cuenta, clave, "profileTab");

        static Phone Perfil(Usuario socio) => Perfil(socio.Email, socio.Password);

        static void Llenar(Phone phone, params string[] campos)
        {
            // Fields come as id/value pairs, and an odd count throws when the missing value is
            // read.
            for (int i = 0; i < campos.Length; i += 2)
                phone.Type(campos[i], campos[i + 1]);
            // One Wait after all the typing lets lookups started by the fields, such as the postal
            // code's, finish.
            Assert.True(phone.Wait());
        }

        static void Pulsar(Phone phone, string id)
        {
            phone.Click(id);
            Assert.True(phone.Wait());
        }

        static string Dialogo(Phone phone) => phone.Screen().Split("-- dialog").Last();

        [Fact]
        public void ElPerfilMuestraElSocioSuNivelSaldoYFavoritos()
        {
            var socio = SocioConSaldo();
            var phone = Perfil(socio);

            Assert.Equal("Vela Rosa", Texto(phone, "nombre_valor_text_view"));
            Assert.Equal(socio.MembershipNumber, Texto(phone, "noSocioValueTextView"));
            // Platinum maps to the platino drawable.
            Assert.Equal("@drawable/platino", ((ImageView)phone.Find("membership_level_image_view")).ImageSource);
            Assert.Equal("10%", Texto(phone, "levelPercentageTextView"));
            Assert.Equal("-", Texto(phone, "nextLevelTextView"));
            Assert.Equal(600.50.ToString("C"), Texto(phone, "saldo_favor_cantidad_text_view"));
            Assert.Equal("0 productos", Texto(phone, "productos_favoritos_text_view"));
        }

        [Fact]
        public void LosMovimientosDelSaldoSumanLosNoAnulados()
        {
            var phone = Perfil(SocioConSaldo());
            Pulsar(phone, "saldo_favor_linear_layout");

            Assert.Equal(600.50.ToString("C"), Texto(phone, "saldoTotalTextView"));
            var lista = (RecyclerView)phone.Find("movimientosRecyclerView");
            // Reads one rendered row as type, amount, date and running balance, joined by spaces.
            string Fila(int i) => string.Join(" ", new[] { Resource.Id.tipoTextView, Resource.Id.montoTextView, Resource.Id.fechaTextView, Resource.Id.saldoTextView }
                .Select(id => lista.GetChildAt(i).FindViewById<TextView>(id).Text));
            // There are three rows because the voided movement is left out, and the newest is
            // listed first.
            Assert.Equal(3, lista.ChildCount);
            Assert.Equal($"Abono {250.50:C} {new DateTime(2024, 9, 20):d} {600.50:C}", Fila(0));
            // A redemption shows as a negative Cargo; the running balances go 500, then 500 − 150
            // = 350, then 350 + 250.50 = 600.50.
            Assert.Equal($"Cargo {-150.0:C} {new DateTime(2024, 7, 10):d} {350.0:C}", Fila(1));
            Assert.Equal($"Abono {500.0:C} {new DateTime(2024, 6, 2):d} {500.0:C}", Fila(2));
        }

        [Fact]
        public async Task ElSaldoYSusMovimientosSeLeenIgualConComaDecimal()
        {
            var socio = SocioConSaldo();
            // Signs in without opening a tab; the controllers are then called directly.
            Entrar(socio.Email, socio.Password);
            var cultura = CultureInfo.CurrentCulture;
            // es-ES uses a comma as decimal separator while the stored amounts use a dot, so the
            // values must parse the same way under either culture.
            CultureInfo.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                await Llamar(cb => SaldoFavorController.GetRemoteDataForUser((s, m) => cb(s, m)));
                var movimientos = SaldoFavorController.GetAllLocalData();
                // Adds the two fields of each movement and sorts the results, so each amount is
                // checked whichever way it is split between Abono and Cargo.
                Assert.Equal(new[] { 150, 250.5, 500 }, movimientos.Select(m => m.Abono + m.Cargo).OrderBy(m => m));
                Assert.Equal(new[] { 350, 500, 600.5 }, movimientos.Select(m => m.Saldo).OrderBy(m => m));
                await Llamar(cb => SaldoFavorController.GetSaldoFavor((s, m) => cb(s, m)));
                Assert.Equal(600.5, SaldoFavorController.SaldoTotal);
            }
            finally
            {
                // Restores the culture so later code on this thread formats and parses as before.
                CultureInfo.CurrentCulture = cultura;
            }
        }

        [Fact]
        public void UnaDireccionSeAgregaYEditaConElCodigoPostal()
        {
            var socio = fixture.Socio();
            var phone = Perfil(socio);
            Pulsar(phone, "address_add_button");
            // Typing 66220 looks up the postal code and fills the city, and the neighbourhood list
            // then has entries to Select.
            Llenar(phone, "editText_nombre", "Casa", "editText_telefono", "8110001234", "editText_cp", "66220");
            Assert.Equal("San Pedro Garza García", Texto(phone, "editText_ciudad"));
            phone.Select("autoCompleteTextView_colonia", 2);
            Llenar(phone, "editText_calle", "Pino", "editText_numExt", "7");
            Pulsar(phone, "saveButton");
            Assert.Contains("Tu dirección se ha guardado.", Dialogo(phone));
            phone.Ok();
            // A saved address renders as street, number and colony on the first line and the city
            // on the next.
            Assert.StartsWith("Pino #7 , Col. Residencial San Agustín\nSan Pedro Garza García", Texto(phone, "address_text_view"));

            Pulsar(phone, "address_edit_button");
            Llenar(phone, "editText_calle", "Roble");
            Pulsar(phone, "saveButton");
            phone.Ok();
            Assert.StartsWith("Roble #7 , Col. Residencial San Agustín", Texto(phone, "address_text_view"));
            // Exactly one stored address for the member shows that editing updated the row instead
            // of adding another.
            Assert.Equal("Roble", (string)Assert.Single(Datos.Tabla("direcciones"), d => (long)d["ProfileId"] == socio.ProfileId)["Address1"]);
        }

        [Fact]
        public void LaDireccionValidaSusCamposYElCodigoPostal()
        {
            var phone = Perfil(fixture.Socio());
            Pulsar(phone, "address_add_button");
            // Saving the empty form marks each required field, and the errors appear next to the
            // field hints in the dump.
            phone.Click("saveButton");
            var dialogo = Dialogo(phone);
            Assert.Contains("hint \"Nombre de la dirección\" error \"Este campo no debe estar vacío.\"", dialogo);
            Assert.Contains("hint \"Colonia\" error \"Debes seleccionar una colonia.\"", dialogo);

            Llenar(phone, "editText_cp", "66220");
            Assert.Equal("San Pedro Garza García", Texto(phone, "editText_ciudad"));
            // Four digits look nothing up; leaving the field clears the place.
            Llenar(phone, "editText_telefono", "81-12", "editText_cp", "6622", "editText_calle", "Pino");
            phone.Click("saveButton");
            Assert.Contains("hint \"Teléfono\" error \"Escribe un teléfono válido.\"", Dialogo(phone));
            Assert.Equal("", Texto(phone, "editText_ciudad"));
            Assert.Null(((AutoCompleteTextView)phone.Find("autoCompleteTextView_colonia")).Adapter);

            Llenar(phone, "editText_cp", "99999");
            // A five-digit code the server does not know brings a not-found dialog instead of
            // filling in the place.
            Assert.Contains("No encontramos el código postal 99999.", Dialogo(phone));
        }

        [Fact]
        public void LosDatosDeFacturacionSeAgreganYEditan()
        {
            var socio = fixture.Socio();
            var phone = Perfil(socio);
            Pulsar(phone, "registry_key_add_button");
            Llenar(phone, "RegisteredNameEditText", "Rosa Vela", "RegistryKeyEditText", "VERO800101AB1", "PhoneEditText", "8110009999", "ZipCodeEditText", "25280");
            // Postal code 25280 fills the state with Coahuila before a neighbourhood is chosen.
            Assert.Equal("Coahuila", Texto(phone, "StateEditText"));
            phone.Select("NeighborhoodAutoComplete", 2);
            Llenar(phone, "AddressEditText", "Juárez", "BuildingNumberEditText", "5");
            Pulsar(phone, "SaveButton");
            Assert.Contains("Tus datos de facturación se han guardado.", Dialogo(phone));
            phone.Ok();
            Assert.Contains("rfc_spinner Spinner \"Rosa Vela / VERO800101AB1\"", phone.Screen());

            Pulsar(phone, "registry_key_edit_button");
            Llenar(phone, "PhoneEditText", "8110007777");
            Pulsar(phone, "SaveButton");
            phone.Ok();
            // One stored billing row for the member: the edit changed the phone and kept the
            // neighbourhood picked earlier.
            var rfc = Assert.Single(Datos.Tabla("facturacion"), r => (long)r["ProfileId"] == socio.ProfileId);
            Assert.Equal("8110007777", (string)rfc["PhoneNumber"]);
            Assert.Equal("República Oriente", (string)rfc["Colony"]);
        }

        [Fact]
        public void ElRfcValidaSusCampos()
        {
            var phone = Perfil(fixture.Socio());
            Pulsar(phone, "registry_key_add_button");
            Llenar(phone, "RegisteredNameEditText", "Rosa Vela", "RegistryKeyEditText", "VERO80");
            phone.Click("SaveButton");

            // A six-character key fails the RFC check, and the empty phone is reported on the same
            // save.
            Assert.Contains("hint \"RFC\" error \"Escribe un RFC válido.\"", Dialogo(phone));
            Assert.Contains("hint \"Teléfono\" error \"Este campo no debe estar vacío.\"", Dialogo(phone));
        }

        [Fact]
        public void LaDireccionYLosDatosDeFacturacionPredeterminadosSeEligenYSeConservan()
        {
            var phone = Perfil("ana.lopez@correo.example", "Garrino2024");
            // Select positions are one past list indexes, so position 2 picks the second address
            // and the second billing entry.
            var segunda = AddressController.GetAllLocalData()[1];
            phone.Select("default_address_auto_complelte", 2);
            phone.Select("rfc_spinner", 2);
            Assert.Equal(segunda.FullAddress, Texto(phone, "address_text_view"));

            // Leaving and reopening the tab rebuilds the profile, so the choices must come back
            // from the saved session.
            phone.Click("productsTab");
            Pulsar(phone, "profileTab");
            Assert.Contains("rfc_spinner Spinner \"Boutique López y Asociados / BLA190315KL2\"", phone.Screen());
            Assert.Equal(segunda.AddressNickName, Texto(phone, "default_address_auto_complelte"));
            Assert.Equal("BLA190315KL2", UserSessionController.GetLocalData().DefaultRegistryKeyId);
        }

        [Fact]
        public async Task CambiarLaTiendaConElCarritoLlenoPideConfirmacionYLoVacia()
        {
            var socio = fixture.Socio();
            Carritos.Agregar(Datos, socio, 158650, "15865003", 2);
            var phone = Perfil(socio);
            // Loads the member's cart into the app so the badge has a count; switching tabs
            // redraws the profile with it.
            await Llamar(cb => CartController.GetCarritoRemote(false, false, (s, m) => cb(s, m)));
            phone.Click("productsTab");
            Pulsar(phone, "profileTab");
            Assert.Equal("2", Texto(phone, "carrito_compras_cantidad_text_view"));

            // Picking a different store with a full cart asks first, using the text of the
            // MensajeVaciarCarrito parameter.
            phone.Select("default_store_auto_complete", 3);
            Assert.Contains(ParametroController.GetParametroValor("MensajeVaciarCarrito"), Dialogo(phone));
            phone.Ok();
            Assert.True(phone.Wait());

            // Position 3 is index 2; the choice is saved both in the session and on the member,
            // and the cart is emptied, so the badge goes away.
            var tienda = BranchController.GetAllLocalData()[2];
            Assert.Equal(tienda.Id, UserSessionController.GetLocalData().DefaultBranchId);
            Assert.Equal(tienda.Id, socio.DefaultStoreId);
            Assert.Empty(Carritos.De(Datos, socio).Lineas);
            Assert.DoesNotContain("carrito_compras_cantidad_text_view", phone.Screen());
        }

        [Fact]
        public void LaFotoSeTomaOEligeYSeMuestra()
        {
            var phone = Perfil(fixture.Socio());
            string Foto() => ((ImageView)phone.Find("profile_image_view")).ImageSource;
            phone.Click("profile_image_view");
            // Item 1 takes a photo stored as Perfil/foto_perfil.jpg and item 2 picks an image,
            // here a .png; each time the session's Picture follows the displayed image.
            phone.Click("items", 1);
            Assert.True(phone.Wait());
            Assert.EndsWith("Perfil/foto_perfil.jpg", Foto());
            Assert.Equal(Foto(), UserSessionController.GetLocalData().Picture);

            phone.Click("profile_image_view");
            phone.Click("items", 2);
            Assert.True(phone.Wait());
            Assert.EndsWith(".png", Foto());
            Assert.Equal(Foto(), UserSessionController.GetLocalData().Picture);
        }

        [Fact]
        public void CerrarSesionTrasConfirmarVuelveAlInicioSinDatos()
        {
            var phone = Perfil("ana.lopez@correo.example", "Garrino2024");
            // The session token is kept so the test can check afterwards that the server no longer
            // knows it.
            string token = UserSessionController.GetLocalData().A;
            phone.Click("cerrar_sesion_button");
            // Cancelling keeps the member signed in on the navigation screen.
            phone.Cancel();
            Assert.IsType<NavigationActivity>(phone.Activity);

            phone.Click("cerrar_sesion_button");
            phone.Ok();
            Assert.True(phone.Wait());
            Assert.IsType<LauncherActivity>(phone.Activity);
            // Signing out clears the local session and addresses and ends the server session.
            Assert.Null(UserSessionController.GetLocalData());
            Assert.Empty(AddressController.GetAllLocalData());
            Assert.Null(Datos.UsuarioDeSesion(token));
        }

        [Fact]
        public async Task EliminarLaCuentaTrasConfirmarImpideEntrar()
        {
            var socio = fixture.Socio();
            var phone = Perfil(socio);
            phone.Click("boton_eliminar_cuenta");
            phone.Ok();
            Assert.True(phone.Wait());

            Assert.IsType<LauncherActivity>(phone.Activity);
            Assert.Null(UserSessionController.GetLocalData());
            var (estado, _) = await Llamar(cb => SessionController.SignInWithCredentials(socio.Email, socio.Password, "", SistemaOperativoEnum.Android, (s, m) => cb(s, m)));
            // After deletion the same credentials only get a Warning status.
            Assert.Equal(RequestStatusEnum.Warning, estado);
        }

        [Fact]
        public async Task ElSiguienteNivelYLoQueFaltaParaAlcanzarlo()
        {
            var socio = fixture.Socio();
            // One order of 2 × 1000 less a 150 discount gives 1850 in sales.
            Pedido.Agregar(Datos, new Pedido { ProfileId = socio.ProfileId, Descuento = 150, Lineas = { new LineaPedido { ProductId = 158650, Sku = "15865003", Cantidad = 2, Precio = 1000 } } });
            Perfil(socio);
            Assert.Equal(7, NivelController.GetNivelSiguiente(5).Porcentaje);

            await Llamar(cb => SaldoFavorController.GetVentasSocio((s, m) => cb(s, m)));
            // 1850 in sales with 3150 missing puts the next threshold at 5000.
            Assert.Equal(1850, SaldoFavorController.TotalVentas);
            Assert.Equal(3150.0.ToString("C"), NivelController.GetFaltanteSiguienteNivel());
            SaldoFavorController.TotalVentas = 4999.5;
            // Half a unit short of 5000 still owes 0.5.
            Assert.Equal(0.5.ToString("C"), NivelController.GetFaltanteSiguienteNivel());
            SaldoFavorController.TotalVentas = 5000;
            // Reaching 5000 moves to the next level, which owes 10000 more, so its threshold is
            // 15000.
            Assert.Equal(10000.0.ToString("C"), NivelController.GetFaltanteSiguienteNivel());
            // The open-ended top level is its own successor: nothing is owed.
            SaldoFavorController.TotalVentas = 35000;
            Assert.Equal(0.ToString("C"), NivelController.GetFaltanteSiguienteNivel());
        }
    }
}
