/*
 * Record of one client of an operator: status and name, three physical and three postal address
 * lines with a postal area code, a main phone number, a contact person with phone and email, and a
 * VAT number. Every field except the long id is a free string, and nothing is checked.
 */
namespace Launchpad.LIB.Models
{
    public class ClientModel
    {
        public long IdClient { get; set; }
        public string OperatorCode { get; set; }
        public string ClientStatus { get; set; }
        public string ClientName { get; set; }
        public string PhysicalAddress1 { get; set; }
        public string PhysicalAddress2 { get; set; }
        public string PhysicalAddress3 { get; set; }
        public string PostalAddress1 { get; set; }
        public string PostalAddress2 { get; set; }
        public string PostalAddress3 { get; set; }
        public string PostalAreaCode { get; set; }
        public string PhoneNumber { get; set; }
        public string ContactPerson { get; set; }
        public string ContactPhone { get; set; }
        public string ContactEmail { get; set; }
        public string VATNumber { get; set; }


    }
}
