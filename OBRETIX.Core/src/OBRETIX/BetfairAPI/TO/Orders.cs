/*
 * Defines the order requests sent to placeOrders and the reports and current-order summaries read
 * back. A PlaceInstruction wraps a LimitOrder with its size, price and persistence. The execution
 * reports give an overall status with an error code, plus per-instruction reports.
 * CurrentOrderSummary carries a live bet's price, matched and remaining size.
 */
using System;
using System.Collections.Generic;

namespace OBRETIX.BetfairAPI.TO
{
    public class PlaceInstruction
    {
        /// <summary>
        /// Every instruction starts as a LIMIT order, whose details go in LimitOrder.
        /// </summary>
        public PlaceInstruction()
        {
            OrderType = "LIMIT";
        }

        public long SelectionId { get; set; }

        public double Handicap { get; set; }

        public Side Side { get; set; }

        public string OrderType { get; set; }

        public LimitOrder LimitOrder { get; set; }
    }

    public class LimitOrder
    {
        public double Size { get; set; }

        public double Price { get; set; }

        /// <summary>
        /// Sent by name; the value decides what happens to the unmatched part when the market turns
        /// in play.
        /// </summary>
        public PersistenceType PersistenceType { get; set; }
    }

    /// <summary>
    /// Status is SUCCESS or FAILURE (with ErrorCode).
    /// </summary>
    public class PlaceExecutionReport
    {
        public string Status { get; set; }

        public string ErrorCode { get; set; }

        public List<PlaceInstructionReport> InstructionReports { get; set; }
    }

    public class PlaceInstructionReport
    {
        public string Status { get; set; }

        public string ErrorCode { get; set; }

        /// <summary>
        /// The id that CancelOrders later takes to cancel this bet.
        /// </summary>
        public string BetId { get; set; }

        public double AveragePriceMatched { get; set; }

        public double SizeMatched { get; set; }
    }

    public class CancelExecutionReport
    {
        public string Status { get; set; }

        public string ErrorCode { get; set; }

        public List<CancelInstructionReport> InstructionReports { get; set; }
    }

    public class CancelInstructionReport
    {
        public string Status { get; set; }

        public string ErrorCode { get; set; }

        public string BetId { get; set; }
    }

    public class CurrentOrderSummary
    {
        public string BetId { get; set; }

        public string MarketId { get; set; }

        public long SelectionId { get; set; }

        public PriceSize PriceSize { get; set; }

        public Side Side { get; set; }

        public PersistenceType PersistenceType { get; set; }

        public DateTime PlacedDate { get; set; }

        public double AveragePriceMatched { get; set; }

        public double SizeMatched { get; set; }

        public double SizeRemaining { get; set; }
    }

    public class PriceSize
    {
        public double Price { get; set; }

        public double Size { get; set; }
    }
}
