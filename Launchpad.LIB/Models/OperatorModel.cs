/*
 * Plain data record of an operator: numeric id, code and name.
 */
namespace Launchpad.LIB.Models
{
    public class OperatorModel
    {
        public long IdOperator { get; set; }
        public string OperatorCode { get; set; }
        public string OperatorName { get; set; }
    }
}
