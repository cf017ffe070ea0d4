/*
 * Payment reference values for an order: OrderNumber, AtgOrderNumber, PaynetRefCode and one DvApp
 * value per bank, held as plain properties without storage attributes.
 */
namespace Garrino.Mobile.Models
{
    public class ReferenciaPago
    {
        public string OrderNumber { get; set; }
        public string AtgOrderNumber { get; set; }
        public string PaynetRefCode { get; set; }
        public string DvAppHsbc { get; set; }
        public string DvAppBancomer { get; set; }
        public string DvAppBanorte { get; set; }
        public string DvAppSantander { get; set; }
        public string DvAppBanamex { get; set; }
    }
}
