namespace Launchpad.GALVADOR.Models
{
    /// <summary>
    /// The mission (FOM and issue) selected for this session
    /// </summary>
    public class MissionSettings
    {
        public long MissionId { get; set; }

        public int IssueNumber { get; set; }

        /// <summary>
        /// Folder of the mission's files, FOM_id_issue. Null when no mission is selected
        /// </summary>
        public string MissionFolder
        {
            // For example, MissionId 12 with IssueNumber 3 gives "FOM_12_3".
            get { return MissionId > 0 ? "FOM_" + MissionId + "_" + IssueNumber : null; }
        }

        /// <summary>
        /// Identifies the mission and issue a page has loaded
        /// </summary>
        public string MissionReference
        {
            // Includes the issue, so a new issue of the same mission counts as a different
            // reference.
            get { return MissionFolder; }
        }
    }
}
