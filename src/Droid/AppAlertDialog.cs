/*
 * Shows a one-button alert whose title is picked from the request outcome. Success and OK read as
 * success, Warning and Empty as a notice, and every other outcome as an error.
 */
using System;
using Android.Content;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid
{
    /// <summary>
    /// One-button alert whose title tells the request's outcome.
    /// </summary>
    public static class AppAlertDialog
    {
        /// <summary>
        /// The button text defaults to OK, and with a null onClick the button simply closes the
        /// dialog.
        /// </summary>
        public static void ShowSimpleAlert(Context context, RequestStatusEnum status, string message, string button = "OK", EventHandler<DialogClickEventArgs> onClick = null)
        {
            int title;
            switch (status)
            {
                case RequestStatusEnum.Success:
                case RequestStatusEnum.OK:
                    title = Resource.String.alerta_titulo_exito;
                    break;
                case RequestStatusEnum.Warning:
                case RequestStatusEnum.Empty:
                    title = Resource.String.alerta_titulo_aviso;
                    break;
                // Error, Fail and DATA_ERROR all land here.
                default:
                    title = Resource.String.alerta_titulo_error;
                    break;
            }

            new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(button, onClick)
                .Show();
        }
    }
}
