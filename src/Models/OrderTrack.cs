/*
 * A SQLite row keyed by EventId, holding the Fecha, Descripcion and Lugar values.
 */
using System;
using SQLite;

namespace Garrino.Mobile.Models
{
    public class OrderTrack
    {
        [PrimaryKey, Unique]
        public long EventId { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public string Lugar { get; set; }
    }
}
