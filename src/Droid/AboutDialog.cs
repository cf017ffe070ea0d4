/*
 * Builds and immediately shows an about dialog that adds the app's full version and the locally
 * stored user ID to the layout's text. The OK button dismisses the AlertDialog that the Create
 * override stores; Show calls Create, so the field is set before any click.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Controllers;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// Diálogo de la información de la aplicación.
    /// </summary>
    public class AboutDialog : AlertDialog.Builder
    {
        AlertDialog alertDialog;

        public AboutDialog(Context context) : base(context)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.dialog_about, null);
            SetView(view);

            var userSession = UserSessionController.GetLocalData();

            var packageInfo = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
            var versionTextView = view.FindViewById<TextView>(Resource.Id.VersionTextView);
            // The layout's existing text is kept and extended with two line breaks, the version
            // string, and then a line of UID followed by the user ID.
            versionTextView.Text += $"\n\n{packageInfo.GetFullVersion()}" + $"\nUID{userSession.UserId}";

            SetTitle(Resource.String.about_title);
            SetPositiveButton(Resource.String.ok_button, (sender, e) =>
            {
                alertDialog.Dismiss();
            });
            Show();
        }

        public override AlertDialog Create()
        {
            alertDialog = base.Create();
            return alertDialog;
        }
    }
}
