/*
 * Holds a customer's profile data; the sqlite-net attributes make ProfileId the table key. Nested
 * store, shipping and billing objects sit alongside the plain fields.
 */
using Garrino.Mobile.Models;
using SQLite;

namespace Garrino.Mobile.Entidades
{
    public class Perfil
    {

        /// <summary>
        /// ProfileId is both the primary key and unique, so two profiles with the same id cannot
        /// both be stored.
        /// </summary>
        [PrimaryKey, Unique]
        public long ProfileId { get; set; }
        public string Login { get; set; }
        public string CustomerId { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }

        public string LastName { get; set; }
        public string MembershipNumber { get; set; }
        public string MembershipLevel { get; set; }

        public int DiscountPercentage { get; set; }

        public bool FirstPurchaseCompleted { get; set; }

        public bool MigratedCustomers { get; set; }
        public StoreDefault DefaultStore { get; set; }
        public Address ShippingAddress { get; set; }

        public RegistryKey BillingAddress { get; set; }
    }
}
