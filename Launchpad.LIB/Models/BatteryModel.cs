/*
 * Record of one battery: row id, operator, asset and serial numbers, status, and standard start
 * and end levels, which are held as strings rather than numbers.
 */
namespace Launchpad.LIB.Models
{
    public class BatteryModel
    {
        public long IdBatteries { get; set; }
        public string OperatorCode { get; set; }
        public string AssetNumber { get; set; }
        public string SerialNumber { get; set; }
        public string StandardStartLevel { get; set; }
        public string StandardEndLevel { get; set; }
        public string BatStatus { get; set; }



    }
}
