/*
 * A SQLite row whose nullable Id, left null, gets its key from SQLite on insert. Cargo, Abono and
 * Saldo are separate doubles, and no rule here ties them together.
 */
using System;
using Garrino.Mobile.Data;
using SQLite;

namespace Garrino.Mobile.Models
{
    public class SaldoFavor
    {
        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public DateTime Fecha { get; set; }
        public string Concepto { get; set; }
        public string NumeroOperacion { get; set; }
        public TipoSaldoFavorEnum TipoTransaccion { get; set; }
        public double Cargo { get; set; }
        public double Abono { get; set; }
        public double Saldo { get; set; }
    }
}
