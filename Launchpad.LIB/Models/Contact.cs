/*
 * Name, phone and email of one contact, all plain strings.
 */
namespace Launchpad.LIB.Models
{
    public class Contact
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
