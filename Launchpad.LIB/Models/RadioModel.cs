/*
 * Plain data record of a radio: its id, operator code, type, serial number and asset number.
 */
namespace Launchpad.LIB.Models
{
    public class RadioModel
    {
        public long IdRadios { get; set; }
        public string OperatorCode { get; set; }
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        public string AssetNumber { get; set; }
    }
}
