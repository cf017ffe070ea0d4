/*
 * Runs the start screen. OnCreate wires the sign-in, sign-up and recovery sections, readies local
 * storage and starts the catalog syncs. It then either shows sign-in or renews the saved session.
 * Each request sets the busy state, calls its controller and handles the reply back on the UI
 * thread. Sign-in and sign-up end in OnSignedIn, and every successful path ends in OpenNavigation,
 * which fetches user data and, outside local demo, the server cart before NavigationActivity
 * replaces this screen. ShowSection keeps exactly one section visible, and SetBusy disables the
 * three action buttons while a request runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Start of the app: opens the databases and starts the bucket sync, then renews the stored
    /// session or asks for account and password (with sign-up and password recovery on the same
    /// screen), and opens NavigationActivity.
    /// </summary>
    [Activity(MainLauncher = true)]
    public class LauncherActivity : AppCompatActivity
    {
        /// <summary>
        /// One message line is shared by all three sections; it is cleared whenever a section
        /// changes or a request starts.
        /// </summary>
        private TextView messageTextView;
        private ProgressBar progressBar;
        /// <summary>
        /// Only one of these three layouts is visible at a time, which ShowSection enforces.
        /// </summary>
        private View signInLayout;
        private View signUpLayout;
        private View recoverLayout;
        private EditText accountEditText;
        private EditText passwordEditText;
        private EditText signUpEmailEditText;
        private EditText signUpPhoneEditText;
        private EditText signUpFirstNameEditText;
        private EditText signUpLastNameEditText;
        private EditText signUpMiddleNameEditText;
        private EditText signUpPasswordEditText;
        private EditText recoverEmailEditText;
        private Button signInButton;
        private Button signUpButton;
        private Button recoverButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_launcher);

            messageTextView = FindViewById<TextView>(Resource.Id.messageTextView);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            signInLayout = FindViewById(Resource.Id.signInLayout);
            signUpLayout = FindViewById(Resource.Id.signUpLayout);
            recoverLayout = FindViewById(Resource.Id.recoverLayout);
            accountEditText = FindViewById<EditText>(Resource.Id.accountEditText);
            passwordEditText = FindViewById<EditText>(Resource.Id.passwordEditText);
            signUpEmailEditText = FindViewById<EditText>(Resource.Id.signUpEmailEditText);
            signUpPhoneEditText = FindViewById<EditText>(Resource.Id.signUpPhoneEditText);
            signUpFirstNameEditText = FindViewById<EditText>(Resource.Id.signUpFirstNameEditText);
            signUpLastNameEditText = FindViewById<EditText>(Resource.Id.signUpLastNameEditText);
            signUpMiddleNameEditText = FindViewById<EditText>(Resource.Id.signUpMiddleNameEditText);
            signUpPasswordEditText = FindViewById<EditText>(Resource.Id.signUpPasswordEditText);
            recoverEmailEditText = FindViewById<EditText>(Resource.Id.recoverEmailEditText);
            signInButton = FindViewById<Button>(Resource.Id.signInButton);
            signUpButton = FindViewById<Button>(Resource.Id.signUpButton);
            recoverButton = FindViewById<Button>(Resource.Id.recoverButton);

            signInButton.Click += SignInButton_Click;
            signUpButton.Click += SignUpButton_Click;
            recoverButton.Click += RecoverButton_Click;
            // These two links only switch sections; the way back is the back button, handled in
            // OnBackPressed.
            FindViewById(Resource.Id.showSignUpButton).Click += (sender, e) => ShowSection(signUpLayout);
            FindViewById(Resource.Id.showRecoverButton).Click += (sender, e) => ShowSection(recoverLayout);

            AppAnalytics.Instance.Init(this);

            // Storage is readied and the syncs are started before the session check, so they run
            // whether or not anyone is signed in.
            BucketController.InicializarBucket();
            BucketRegistroController.InicializarBucket();
            DatabaseManager.IniciarBucketSincronizado();

            ProductController.Sincronizar();
            CategoryController.Sincronizar();
            CatalagoCBController.Sincronizar();
            BranchController.Sincronizar();
            NivelController.Sincronizar();
            ParametroController.Sincronizar();
            PaqueteriaRastreoController.Sincronizar();
            CatalogController.Sincronizar();

            // With no stored session, sign-in is the first section shown, and the gateway and demo
            // flag are left as they are.
            var userSession = UserSessionController.GetLocalData();
            if (userSession == null)
            {
                ShowSection(signInLayout);
                return;
            }

            // A stored session goes on with the gateway saved at sign-in and a fresh token; it goes
            // on as well when the renewal fails (offline).
            Remote.ServerGateway = UserPreferencesController.GetLocalData().PreferedServer;
            Remote.Instance.UseLocalDemo = userSession.IsLocalTester;
            // The screen stays busy on this path and no section is shown, so nothing can be
            // pressed until navigation takes over.
            SetBusy(true);
            SessionController.ResignInWithCredentials(userSession.Usuario, userSession.Password, AppFirebaseMessagingService.GetToken(this), SistemaOperativoEnum.Android, (requestStatus, message) =>
            {
                RunOnUiThread(OpenNavigation);
            });
        }

        public override void OnBackPressed()
        {
            // From sign-up or recovery, back returns to sign-in instead of leaving; from sign-in
            // it closes the activity as usual.
            if (signUpLayout.Visibility == ViewStates.Visible || recoverLayout.Visibility == ViewStates.Visible)
            {
                ShowSection(signInLayout);
                return;
            }

            base.OnBackPressed();
        }

        private void SignInButton_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            // The account is trimmed, but the password is sent exactly as typed, so leading or
            // trailing spaces count.
            SessionController.SignInWithCredentials(accountEditText.Text.Trim(), passwordEditText.Text, AppFirebaseMessagingService.GetToken(this), SistemaOperativoEnum.Android, (requestStatus, message) =>
            {
                RunOnUiThread(() => OnSignedIn(requestStatus, message));
            });
        }

        private void SignUpButton_Click(object sender, EventArgs e)
        {
            // Every profile field is trimmed; the password, as in sign-in, is passed untrimmed.
            var newUser = new UserSessionController
            {
                Email = signUpEmailEditText.Text.Trim(),
                Phone = signUpPhoneEditText.Text.Trim(),
                FirstName = signUpFirstNameEditText.Text.Trim(),
                LastName = signUpLastNameEditText.Text.Trim(),
                MiddleName = signUpMiddleNameEditText.Text.Trim()
            };

            SetBusy(true);
            // A successful sign-up signs in with the new account.
            newUser.SignUpWithPassword(signUpPasswordEditText.Text, AppFirebaseMessagingService.GetToken(this), SistemaOperativoEnum.Android, (requestStatus, message) =>
            {
                RunOnUiThread(() => OnSignedIn(requestStatus, message));
            });
        }

        private void RecoverButton_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            PasswordController.RecoverRemote(recoverEmailEditText.Text.Trim(), (requestStatus, message) =>
            {
                RunOnUiThread(() =>
                {
                    SetBusy(false);
                    // The sign-in section is shown before the message because ShowSection clears
                    // the message line; the reverse order would erase the reply.
                    if (requestStatus == RequestStatusEnum.Success)
                    {
                        ShowSection(signInLayout);
                    }
                    ShowMessage(message);
                });
            });
        }

        private void OnSignedIn(RequestStatusEnum requestStatus, string message)
        {
            SetBusy(false);
            // Success alone doesn't open the app: a Success with a non-empty message is shown as a
            // message and keeps the person here. A failure with no message falls back to the
            // request_failed string.
            if (requestStatus == RequestStatusEnum.Success && string.IsNullOrEmpty(message))
            {
                OpenNavigation();
            }
            else
            {
                ShowMessage(message ?? GetString(Resource.String.request_failed));
            }
        }

        private void OpenNavigation()
        {
            UserSessionController.GetDatosUsuario();
            // The tabs read the local cart (badges, store change), so the server's comes first.
            if (Remote.Instance.UseLocalDemo)
            {
                ShowNavigation();
                return;
            }
            // The cart reply's status is ignored; navigation opens whether the fetch succeeds or
            // fails.
            CartController.GetCarritoRemote(false, false, (requestStatus, message) => RunOnUiThread(ShowNavigation));
        }

        private void ShowNavigation()
        {
            StartActivity(new Intent(this, typeof(NavigationActivity)));
            // Finishing the launcher means back from NavigationActivity doesn't return here.
            Finish();
        }

        private void ShowSection(View section)
        {
            // Each section is hidden unless it is the one passed; a view that is none of the three
            // would hide all of them.
            signInLayout.SetGone(section != signInLayout);
            signUpLayout.SetGone(section != signUpLayout);
            recoverLayout.SetGone(section != recoverLayout);
            ShowMessage(null);
        }

        private void ShowMessage(string message)
        {
            messageTextView.Text = message;
            messageTextView.SetGone(string.IsNullOrEmpty(message));
        }

        private void SetBusy(bool busy)
        {
            // Starting a request clears the old message, while ending one leaves it, so callers
            // show the result after SetBusy(false).
            if (busy)
            {
                ShowMessage(null);
            }
            progressBar.SetGone(!busy);
            signInButton.Enabled = !busy;
            signUpButton.Enabled = !busy;
            recoverButton.Enabled = !busy;
        }
    }
}
