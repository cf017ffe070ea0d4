/*
 * Hosts the main screen: checking a tab builds a new fragment and replaces whatever fills the
 * container. Fragments talk back through the settable delegates: IsBackPressed decides back
 * handling, and OnTouchUp is run after every touch release. From the menu, the change-password
 * dialog sends the three fields to the server and, on success, stores the new password in the
 * local session. SignOut clears the session and restarts the launcher in a fresh task.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Controllers;
using Garrino.Mobile.Data;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Main screen: the four fragments one at a time, switched by the tabs (an intent with
    /// OrderListFragment.OrderIdExtra opens the orders tab); About and password change from the menu.
    /// </summary>
    [Activity]
    public class NavigationActivity : AppCompatActivity
    {
        /// <summary>
        /// Set by the shown fragment: true when the back press is not taken by the fragment.
        /// </summary>
        public Func<bool> IsBackPressed { get; set; }

        /// <summary>
        /// Run after every touch release once the touch has been dispatched, whichever view took
        /// it; when null, nothing runs.
        /// </summary>
        public Action OnTouchUp { get; set; }

        public Action TiendaSeleccionada { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_navigation);

            var tabsRadioGroup = FindViewById<RadioGroup>(Resource.Id.tabsRadioGroup);
            tabsRadioGroup.CheckedChange += (sender, e) => ShowTab(e.CheckedId);
            // Check raises CheckedChange, so this call loads the first fragment: orders when the
            // intent carries the order extra, products otherwise.
            tabsRadioGroup.Check(Intent?.HasExtra(OrderListFragment.OrderIdExtra) == true ? Resource.Id.ordersTab : Resource.Id.productsTab);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.navigation, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.aboutMenuItem:
                    new AboutDialog(this);
                    return true;
                case Resource.Id.changePasswordMenuItem:
                    ShowChangePassword();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // With no handler set, back works as usual; otherwise, back goes through only when the
            // handler returns true.
            if (IsBackPressed == null || IsBackPressed())
            {
                base.OnBackPressed();
            }
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // The touch is dispatched first so the handler runs after views have reacted to it;
            // the handled flag is returned unchanged.
            var handled = base.DispatchTouchEvent(ev);
            if (ev.Action == MotionEventActions.Up)
            {
                OnTouchUp?.Invoke();
            }
            return handled;
        }

        /// <summary>
        /// Local sign-out; the launcher starts anew in a new task.
        /// </summary>
        public void SignOut()
        {
            SessionController.SignOut();
            // Demo mode is turned off here, so the launcher starts fresh against the server
            // gateway.
            Remote.Instance.UseLocalDemo = false;
            // NewTask with ClearTask removes this activity and everything else in the task, so
            // back can't reach the signed-out screens.
            StartActivity(new Intent(this, typeof(LauncherActivity)).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask));
        }

        private void ShowTab(int tabId)
        {
            // Every switch makes a new fragment, so a tab keeps no state across switches; an
            // unknown id leaves the current fragment in place.
            Fragment fragment = tabId switch
            {
                Resource.Id.productsTab => new ProductListFragment(),
                Resource.Id.catalogsTab => new CatalogListFragment(),
                Resource.Id.ordersTab => new OrderListFragment(),
                Resource.Id.profileTab => new ProfileFragment(),
                _ => null,
            };
            if (fragment != null)
            {
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, fragment).Commit();
            }
        }

        private void ShowChangePassword()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.dialog_change_password, null);
            new AlertDialog.Builder(this)
                .SetTitle(Resource.String.change_password_title)
                .SetView(view)
                .SetNegativeButton(Resource.String.cancel_button, (sender, e) => { })
                .SetPositiveButton(Resource.String.change_password_button, (sender, e) =>
                {
                    // The session and the three fields are read when the button is pressed, not
                    // when the dialog opens.
                    var user = UserSessionController.GetLocalData();
                    var newPassword = view.FindViewById<EditText>(Resource.Id.newPasswordEditText).Text;
                    // The confirmation goes to the server with the other two fields; nothing here
                    // checks that it matches the new password.
                    PasswordController.ChangeRemote((int)user.UserId, user.Usuario,
                        view.FindViewById<EditText>(Resource.Id.oldPasswordEditText).Text, newPassword,
                        view.FindViewById<EditText>(Resource.Id.confirmPasswordEditText).Text, (requestStatus, message) =>
                        {
                            RunOnUiThread(() =>
                            {
                                // The stored password renews the session at the next start.
                                if (requestStatus == RequestStatusEnum.Success)
                                {
                                    user.Password = newPassword;
                                    user.SaveLocal();
                                }
                                // The reply is shown whatever the outcome; a null message uses the
                                // request_failed string.
                                new AlertDialog.Builder(this)
                                    .SetMessage(message ?? GetString(Resource.String.request_failed))
                                    .SetPositiveButton(Resource.String.ok_button, (s, a) => { })
                                    .Show();
                            });
                        });
                })
                .Show();
        }
    }
}
