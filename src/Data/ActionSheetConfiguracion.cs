/*
 * Holds the settings for an action sheet. The constructor shows the cancel option, hides the title
 * and leaves it empty, and leaves Opciones null until it is set.
 */
using System.Collections.Generic;

namespace Garrino.Mobile.Data
{
    public class ActionSheetConfiguracion
    {
        public ActionSheetConfiguracion()
        {
            this.VerCancelar = true;
            this.Titulo = string.Empty;
            this.VerTitulo = false;
        }
        public string Titulo { get; set; }
        public bool VerTitulo { get; set; }
        public bool VerCancelar { get; set; }

        public List<ActionSheetOpciones> Opciones { get; set; }
    }
}
