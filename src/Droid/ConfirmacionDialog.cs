/*
 * Builds and at once shows a modal two-button confirmation from a DialogoConfirmarConfiguracion,
 * passing the pressed button to the callback as Aceptar or Cancelar.
 */
using System;
using Android.Content;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid.Dialogs
{
    /// <summary>
    /// Shows itself on construction and answers Aceptar or Cancelar with the button pressed.
    /// </summary>
    public class ConfirmacionDialog : AlertDialog.Builder
    {
        public ConfirmacionDialog(Context context, DialogoConfirmarConfiguracion configuracion, Action<RespuestaDialogoConfirmacionEnum> callback) : base(context)
        {
            if (!string.IsNullOrEmpty(configuracion.Titulo))
            {
                SetTitle(configuracion.Titulo);
            }

            SetMessage(configuracion.Mensaje);
            // Back presses and outside touches can't close it, so the person has to press one of
            // the two buttons.
            SetCancelable(false);
            // The callback may be null; the buttons still close the dialog.
            SetPositiveButton(configuracion.TextoAceptar, (sender, e) => callback?.Invoke(RespuestaDialogoConfirmacionEnum.Aceptar));
            SetNegativeButton(configuracion.TextoCancelar, (sender, e) => callback?.Invoke(RespuestaDialogoConfirmacionEnum.Cancelar));
            Show();
        }
    }
}
