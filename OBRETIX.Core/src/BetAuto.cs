/*
 * Holds the settings for one automatic action on a bet. The constructor fixes the type, tick count
 * and the hedge and stake flags. The bet id, trailing state, trailing odd and processed flag stay
 * writable so later steps can update them.
 */
namespace OBRETIX.Core.TO
{
    public class BetAuto
    {

        private string betId;
        private AutoTypeEnum type;
        private int ticks;
        private bool hedge;
        private bool trailing;
        private double trailingOdd;
        private bool isProcessed;
        private bool stake;

        /// <summary>
        /// Starts out not trailing and not processed, while BetId stays null and TrailingOdd stays
        /// 0 until a caller sets them.
        /// </summary>
        public BetAuto(AutoTypeEnum type, int ticks, bool hedge, bool stake)
        {
            this.type = type;
            this.ticks = ticks;
            this.hedge = hedge;

            this.trailing = false;
            this.isProcessed = false;
            this.stake = stake;
        }

        public string BetId
        {
            get { return betId; }
            set { betId = value; }
        }

        public AutoTypeEnum Type
        {
            get { return type; }
        }

        public int Ticks
        {
            get { return ticks; }
        }

        public bool Hedge
        {
            get { return hedge; }
        }

        public bool Trailing
        {
            get { return trailing; }
            set { trailing = value; }
        }

        public double TrailingOdd
        {
            get { return trailingOdd; }
            set { trailingOdd = value; }
        }

        public bool IsProcessed
        {
            get { return isProcessed; }
            set { isProcessed = value; }
        }

        public bool Stake
        {
            get { return stake; }
        }

    }
}
