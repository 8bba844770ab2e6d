/*
 * Record of one camera: row id, operator code, type, serial and asset numbers, a user manual
 * reference and a status, all of them strings apart from the long id.
 */
using System;

namespace Launchpad.LIB.Models
{
    public class CameraModel
    {
        public long IdCameras { get; set; }
        public string OperatorCode { get; set; }
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        public string AssetNumber { get; set; }
        public string UserManual { get; set; }
        public string CamStatus { get; set; }


    }
}
