/*
 * Ranks maintenance progress from Complete at 0 to Unknown at 4.
 */
namespace Launchpad.LIB.Models
{
    public enum MaintenanceStatus
    {
        Complete = 0,
        Busy = 1,
        Next = 2,
        Overdue = 3,
        Unknown = 4
    }
}
