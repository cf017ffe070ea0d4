using System;
using System.Linq;
using Android.Content;
using AndroidX.AppCompat.App;
using Garrino.Mobile.Data;

namespace Garrino.Mobile.Droid.Dialogs
{
    /// <summary>
    /// Shows itself on construction as a list of the options and returns the Valor of the one chosen.
    /// </summary>
    public class ActionSheetDialog : AlertDialog.Builder
    {
        public ActionSheetDialog(Context context, ActionSheetConfiguracion configuracion, Action<int> callback) : base(context)
        {
            var opciones = configuracion.Opciones;

            if (configuracion.VerTitulo)
            {
                SetTitle(configuracion.Titulo);
            }

            SetItems(opciones.Select(o => o.Nombre).ToArray(), (sender, e) => callback?.Invoke(opciones[e.Which].Valor));

            if (configuracion.VerCancelar)
            {
                SetNegativeButton(Resource.String.accion_cancelar, null);
            }

            Show();
        }
    }
}
