/*
 * An SQLite-mapped notification keyed by NotificacionId, holding title, message, URL, creation
 * time and a Leida flag.
 */
using System;
using SQLite;

namespace Garrino.Mobile.Models
{
    public class Notification
    {
        [PrimaryKey, Unique]
        public long NotificacionId { get; set; }
        public string Titulo { get; set; }
        public string Mensaje { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Nullable, so a notification can exist without any order id.
        /// </summary>
        public long? OrdenId { get; set; }
        public bool Leida { get; set; }
        public DateTime FechaCreacion { get; set; }
    }
}
