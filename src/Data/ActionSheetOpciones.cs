/*
 * Holds one option as an integer Valor paired with a display string Nombre.
 */
namespace Garrino.Mobile.Data
{
    public class ActionSheetOpciones
    {
        public int Valor { get; set; }

        public string Nombre { get; set; }
    }
}
