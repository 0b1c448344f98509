using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.Core.TO.Order
{
    /// <summary>
    /// An open order on the exchange. Selected is the tick box that marks it for cancelling.
    /// </summary>
    public class Order
    {
        public string BetId { get; set; }

        public string SelectionName { get; set; }

        public Side Side { get; set; }

        public double Price { get; set; }

        public double Size { get; set; }

        public bool Selected { get; set; }
    }
}
