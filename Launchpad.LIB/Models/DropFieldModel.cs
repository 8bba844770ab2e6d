/*
 * Pairs a display string with a long value.
 */
namespace Launchpad.LIB.Models
{
    public class DropFieldModel
    {
        public string TextField { get; set; }
        public long ValueField { get; set; }
    }
}
