/*
 * Holds a title, a message and two button labels for a dialog. The constructor starts the title
 * and message empty and sets the labels to Aceptar and Cancelar.
 */
namespace Garrino.Mobile.Data
{
    public class DialogoConfirmarConfiguracion
    {
        public DialogoConfirmarConfiguracion()
        {
            this.Titulo = string.Empty;
            this.Mensaje = string.Empty;
            this.TextoAceptar = "Aceptar";
            this.TextoCancelar = "Cancelar";
        }

        public string Titulo { get; set; }

        public string Mensaje { get; set; }

        public string TextoAceptar { get; set; }

        public string TextoCancelar { get; set; }
    }
}
