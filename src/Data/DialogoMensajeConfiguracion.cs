/*
 * Holds the settings for a message dialog: title, message, an accept label with a visibility flag,
 * and a Cerrar flag paired with a TiempoCerrar value. The constructor starts all texts empty,
 * shows the button, leaves Cerrar off and sets TiempoCerrar to 2000.
 */
namespace Garrino.Mobile.Data
{
    public class DialogoMensajeConfiguracion
    {
        public DialogoMensajeConfiguracion()
        {
            this.Titulo = string.Empty;
            this.Mensaje = string.Empty;
            this.TextoAceptar = string.Empty;
            this.VerBotonAceptar = true;
            this.Cerrar = false;
            TiempoCerrar = 2000;
        }

        public string Titulo { get; set; }

        public string Mensaje { get; set; }

        public bool Cerrar { get; set; }

        public int TiempoCerrar { get; set; }

        public bool VerBotonAceptar { get; set; }

        public string TextoAceptar { get; set; }
    }
}
