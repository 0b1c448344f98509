/*
 * Pairs a market id with its alert condition status, which starts as ConditionStatus.NONE on
 * construction.
 */
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.Core.TO
{
    public class AlertRelation
    {
        public string MarkeId { get; set; }
        public ConditionStatus Status { get; set; }
        public AlertRelation(string marketId)
        {
            this.MarkeId = marketId;
            this.Status = ConditionStatus.NONE;
        }
    }
}
