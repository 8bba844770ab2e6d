/*
 * Describes a maintenance folio row with status, registration, times, defects and sign-off.
 */
using System;
namespace Launchpad.LIB.Models
{
    /// <summary>
    /// With the error flag set to true, any use of this type fails to compile, so it can only
    /// remain as a definition.
    /// </summary>
    [Obsolete("Never implemented", true)]
    public class MaintenanceFolioModel
    {

        #region ***************MISSION FOLIO TABLE***************
        public long IdFolio { get; set; }
        public string FolioStatus { get; set; }
        public string Registration { get; set; }
        public int IdRMT { get; set; }
        public int IdRegistration { get; set; }
        public string Depart { get; set; }
        public string FlightNature { get; set; }
        public string Remarks { get; set; }
        public string Defects { get; set; }
        public string Rectified { get; set; }
        public DateTime SignedTime { get; set; }
        public string SignedBy { get; set; }
        #endregion

    }
}
