/*
 * A level with a short Id, int Minimo and Maximo, and short Porcentaje and Adicional values, none
 * of them nullable.
 */
namespace Garrino.Mobile.Models
{
    public class Nivel
    {
        public short Id { get; set; }
        public int Minimo { get; set; }
        public int Maximo { get; set; }
        public short Porcentaje { get; set; }
        public short Adicional { get; set; }
    }
}
