/*
 * Name and phone number of one emergency contact.
 */
namespace Launchpad.LIB.Models
{
    public class EmergencyContacts
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }


    }
}
