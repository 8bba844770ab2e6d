/*
 * Holds one airspace's class, whether it is controlled, and its call sign, frequency and tag.
 */
namespace Launchpad.LIB.Models
{
    public class AirspaceModel
    {
        public string Class { get; set; }
        public bool Controlled { get; set; }
        public string CallSign { get; set; }
        public string Frequency { get; set; }
        public string Tag { get; set; }


    }
}
