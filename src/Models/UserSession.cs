/*
 * A SQLite row keyed by UserId that holds account, contact and membership data along with default
 * choices. The key is not auto-incremented, so the caller supplies UserId, and a second plain
 * insert of the same id fails. By default sqlite-net stores the enum Level as an integer, beside
 * the separate string MembershipLevel; nothing here keeps the two in step. DefaultBranchId is
 * nullable, while DefaultAddressId and DefaultRegistryKeyId are plain strings.
 */
using Garrino.Mobile.Data;
using SQLite;

namespace Garrino.Mobile.Models
{
    public class UserSession
    {
        [PrimaryKey, Unique]
        public long UserId { get; set; }
        public long SesionId { get; set; }
        public long ProfileId { get; set; }
        public string A { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public bool LoginVista { get; set; }
        public string Login { get; set; }
        public string CustomerId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Picture { get; set; }
        public string MembershipNumber { get; set; }
        public string MembershipLevel { get; set; }
        public MembershipLevelEnum Level { get; set; }
        public int DiscountPercentage { get; set; }
        public int CurrentDiscount { get; set; }
        public int NextDiscount { get; set; }
        public float CreditForNextLevel { get; set; }
        public double CreditBalance { get; set; }
        public bool PrimeraCompraRealizada { get; set; }
        public string DefaultAddressId { get; set; }
        public long? DefaultBranchId { get; set; }
        public string DefaultRegistryKeyId { get; set; }
    }
}
