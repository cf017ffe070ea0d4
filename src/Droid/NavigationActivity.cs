using System;
using System.Linq;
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
        /// Fragment of each tab, by type name; a tab whose fragment is not in the build shows
        /// MissingFragment.
        /// </summary>
        private static readonly (int TabId, string FragmentType)[] tabs =
        {
            (Resource.Id.productsTab, "Garrino.Mobile.Droid.ProductListFragment"),
            (Resource.Id.catalogsTab, "Garrino.Mobile.Droid.CatalogListFragment"),
            (Resource.Id.ordersTab, "Garrino.Mobile.Droid.OrderListFragment"),
            (Resource.Id.profileTab, "Garrino.Mobile.Droid.ProfileFragment"),
        };

        /// <summary>
        /// Set by the shown fragment: true when the back press is not taken by the fragment.
        /// </summary>
        public Func<bool> IsBackPressed { get; set; }

        public Action OnTouchUp { get; set; }

        public Action TiendaSeleccionada { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_navigation);

            var tabsRadioGroup = FindViewById<RadioGroup>(Resource.Id.tabsRadioGroup);
            tabsRadioGroup.CheckedChange += (sender, e) => ShowTab(e.CheckedId);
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
            if (IsBackPressed == null || IsBackPressed())
            {
                base.OnBackPressed();
            }
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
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
            Remote.Instance.UseLocalDemo = false;
            StartActivity(new Intent(this, typeof(LauncherActivity)).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask));
        }

        private void ShowTab(int tabId)
        {
            var tab = tabs.FirstOrDefault(t => t.TabId == tabId);
            if (tab.FragmentType == null)
            {
                return;
            }

            var type = typeof(NavigationActivity).Assembly.GetType(tab.FragmentType);
            var fragment = type != null ? (Fragment)Activator.CreateInstance(type) : MissingFragment.For(tab.FragmentType);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, fragment).Commit();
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
                    var user = UserSessionController.GetLocalData();
                    var newPassword = view.FindViewById<EditText>(Resource.Id.newPasswordEditText).Text;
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
                                new AlertDialog.Builder(this)
                                    .SetMessage(message ?? GetString(Resource.String.request_failed))
                                    .SetPositiveButton(Resource.String.ok_button, (s, a) => { })
                                    .Show();
                            });
                        });
                })
                .Show();
        }

        /// <summary>
        /// Empty tab of a fragment that is not in the build yet.
        /// </summary>
        public class MissingFragment : Fragment
        {
            public static MissingFragment For(string fragmentType)
            {
                var fragment = new MissingFragment { Arguments = new Bundle() };
                fragment.Arguments.PutString("fragment", fragmentType.Substring(fragmentType.LastIndexOf('.') + 1));
                return fragment;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = inflater.Inflate(Resource.Layout.fragment_missing, container, false);
                view.FindViewById<TextView>(Resource.Id.missingFragmentTextView).Text = GetString(Resource.String.missing_fragment, Arguments.GetString("fragment"));
                return view;
            }
        }
    }
}
