using System;
using System.ComponentModel;
using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// A placed bet with optional take-profit (TickOffset) and stop-loss links, plus the texts and
    /// colours the grids bind to. Only setters that call OnPropertyChanged refresh bound views.
    /// Plain setters update silently.
    /// </summary>
    public class Bet : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string id;
        private string transactionId;
        private string marketId;
        private long selectionId;
        private string selectionName;
        private Side side;
        private double odd;
        private double stake;
        private DateTime placedDate;
        private string placedDateText;
        private PersistenceType persistenceType;
        private string handicap;

        private bool isProcessed;
        private bool updateBet;
        private string newBetId;
        private double updateStake;
        private bool isCancel;

        private bool isProcessedUnmatched;
        private bool isMatched;
        
        private BetAuto tickOffset;
        private BetAuto stopLoss;

        private string reference;
        private string referenceType;

        private bool isHedge;
        private bool isReal;
        private bool isClosed;

        private int oddIndex;

        private double sizeMatched;

        private double totalStakeSide;
        private double avgOdd;

        private string selNameOrderBets;
        private bool isFirstLine;
        private bool isLastLine;

        private bool isProcessedTO;
        private bool isProcessedSL;
        private bool isMatchedBet;

        private bool isNew;
        private bool isLine;

        private bool isOrderClose;

        private bool isHedgeBet;
        private string processingId;

        private bool trailing;
        private double trailingOdd;
        private int trailingTicks;
        private bool trailingHedge;

        private double tpOdd;
        private double slOdd;

        private double alertStake;

        /// <summary>
        /// Leaves every other field at its default: oddIndex 0, isNew false, placedDateText null
        /// and side the first enum value.
        /// </summary>
        public Bet(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Uses local DateTime.Now as the placed time.
        /// </summary>
        public Bet(string id, int sportId, string eventId, string marketId, long selectionId, string selectionName, string handicap, Side side, double odd, double stake)
            : this(id, sportId, eventId, marketId, selectionId, selectionName, handicap, side, odd, stake, DateTime.Now)
        {
        }

        public Bet(string id, int sportId, string eventId, string marketId, long selectionId, string selectionName, string handicap, Side side, double odd, double stake, DateTime placedDate)
        {
            this.id = id;
            this.SportId = sportId;
            this.EventId = eventId;
            this.marketId = marketId;
            this.selectionId = selectionId;
            this.selectionName = selectionName;
            this.side = side;
            this.odd = odd;
            this.stake = stake;
            this.placedDate = placedDate;
            this.handicap = handicap;

            this.isProcessed = false;
            this.updateBet = false;
            this.newBetId = string.Empty;
            this.updateStake = 0.0;
            this.isCancel = false;

            this.isProcessedUnmatched = false;
            this.isMatched = false;
            
            this.tickOffset = null;
            this.stopLoss = null;

            // The age text starts at "0m" until a caller updates it.
            this.placedDateText = "0m";

            this.isHedge = false;
            this.isReal = false;
            this.isClosed = false;

            // Stored as the negated ladder index, and the OddIndex setter negates it back to read
            // Tool.BetfairOdds. For example, ladder index 10 is stored as -10. Both places must
            // keep the same sign rule.
            this.oddIndex = -Tool.GetOddIndex(this.odd);

            this.sizeMatched = 0.0;
            this.totalStakeSide = 0.0;

            this.avgOdd = 0.0;
            this.selNameOrderBets = string.Empty;

            this.isFirstLine = false;
            this.isLastLine = false;

            this.isProcessedTO = false;
            this.isProcessedSL = false;

            this.isMatchedBet = false;

            // Only this constructor marks a bet as new. The id-only constructor leaves IsNew
            // false.
            this.isNew = true;

            this.isOrderClose = false;

            this.isHedgeBet = false;
            this.processingId = string.Empty;

            this.trailing = false;
            this.trailingOdd = 0.0;
            this.trailingTicks = 0;
            this.trailingHedge = false;

            this.tpOdd = 0;
            this.slOdd = 0;

            this.alertStake = 0;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }

        public string EventId { get; private set; }

        public string MarketId
        {
            get { return marketId; }
        }

        public int SportId { get; private set; }

        public long SelectionId
        {
            get { return selectionId; }
        }

        public string SelectionName
        {
            get { return selectionName; }
            set { selectionName = value; }
        }

        /// <summary>
        /// Changing Side raises no notice, so IsBack, the money texts and the colours keep their
        /// old values in bound views.
        /// </summary>
        public Side Side
        {
            get { return side; }
            set { side = value; }
        }

        public bool IsBack
        {
            get { return side == Side.BACK; }
        }

        public double Odd
        {
            get { return odd; }
            set
            {
                // The exact double comparison skips notices when the value is unchanged. The money
                // texts derived from odd are raised together with Odd.
                if (odd != value)
                {
                    odd = value;

                    OnPropertyChanged("Odd");
                    OnPropertyChanged("OddText");
                    OnPropertyChanged("TotalStake");
                    OnPropertyChanged("PotencialWinnings");
                    OnPropertyChanged("Responsability");
                }
            }
        }

        public double Stake
        {
            get { return stake; }
            set
            {
                // Also raises the derived money texts, which all depend on stake.
                if (stake != value)
                {
                    stake = value;

                    OnPropertyChanged("Stake");
                    OnPropertyChanged("StakeText");
                    OnPropertyChanged("TotalStake");
                    OnPropertyChanged("PotencialWinnings");
                    OnPropertyChanged("Responsability");
                }
            }
        }

        public PersistenceType PersistenceType
        {
            get { return persistenceType; }
            set
            {
                if (persistenceType != value)
                {
                    persistenceType = value;

                    OnPropertyChanged("PersistenceType");
                    OnPropertyChanged("PersistenceText");
                    OnPropertyChanged("IsKeep");
                }
            }
        }

        public string Handicap
        {
            get { return handicap; }
            set { handicap = value; }
        }

        public DateTime PlacedDate
        {
            get { return placedDate; }
            set { placedDate = value; }
        }

        public bool IsProcessed
        {
            get { return isProcessed; }
            set { isProcessed = value; }
        }

        public bool UpdateBet
        {
            get { return updateBet; }
            set { updateBet = value; }
        }

        public string NewBetId
        {
            get { return newBetId; }
            set { newBetId = value; }
        }

        public double UpdateStake
        {
            get { return updateStake; }
            set { updateStake = value; }
        }

        public bool IsCancel
        {
            get { return isCancel; }
            set
            {
                if (isCancel != value)
                {
                    isCancel = value;
                    OnPropertyChanged("IsCancel");
                }
            }
        }

        public bool IsProcessedUnmatched
        {
            get { return isProcessedUnmatched; }
            set { isProcessedUnmatched = value; }
        }

        public bool IsMatched
        {
            get { return isMatched; }
            set { isMatched = value; }
        }

        /// <summary>
        /// Null until an automatic order is attached, so readers must check for null.
        /// </summary>
        public BetAuto TickOffset
        {
            get { return tickOffset; }
            set { tickOffset = value; }
        }

        public BetAuto StopLoss
        {
            get { return stopLoss; }
            set { stopLoss = value; }
        }

        public string Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public string ReferenceType
        {
            get { return referenceType; }
            set { referenceType = value; }
        }

        public string PlacedDateText
        {
            get { return placedDateText; }
            set
            {
                if (placedDateText != value)
                {
                    placedDateText = value;

                    OnPropertyChanged("PlacedDateText");
                }
            }
        }

        public string PersistenceText
        {
            // The first letter of the enum name, for example PERSIST gives "P".
            get { return persistenceType.ToString()[0].ToString(); }
        }

        public bool IsHedge
        {
            get { return isHedge; }
            set { isHedge = value; }
        }

        public bool IsReal
        {
            get { return isReal; }
            set { isReal = value; }
        }

        public bool IsClosed
        {
            get { return isClosed; }
            set { isClosed = value; }
        }

        public bool IsKeep
        {
            get { return persistenceType == PersistenceType.PERSIST; }
        }

        public double SizeMatched
        {
            get { return sizeMatched; }
            set { sizeMatched = value; }
        }

        /// <summary>
        /// Line bets and back bets return the stake. Other lay bets return stake × (odd − 1), for
        /// example 10 at 3.5 gives 25.
        /// </summary>
        public double Responsability
        {
            get
            {
                if (isLine)
                    return this.stake;
                else
                {
                    if (side == Side.BACK)
                    {
                        return stake;
                    }
                    else
                        return stake * (odd - 1);
                }
            }
        }

        public string ForegroundResponsability
        {
            get
            {
                if (side == Side.BACK)
                    return "#69BD45";
                else
                    return "#ED1B2E";
            }
        }

        public double TotalStakeSide
        {
            get { return totalStakeSide; }
            set
            {
                if (totalStakeSide != value)
                {
                    totalStakeSide = value;

                    OnPropertyChanged("TotalStake");
                }
            }
        }

        public double AvgOdd
        {
            get { return avgOdd; }
            set
            {
                if (avgOdd != value)
                {
                    avgOdd = value;
                    OnPropertyChanged("AvgOdd");
                }
            }
        }

        public string OddText
        {
            get
            {
                // Line bets show the raw number with a comma separator turned into a dot, so the
                // text does not depend on culture. Other bets with odd at or below 1, including 0,
                // show "BSP".
                if (isLine)
                {
                    return this.odd.ToString().Replace(",", ".");
                }
                else
                {
                    if (this.odd > 1)
                    {
                        return Tool.OddText(this.odd);
                    }
                    else
                    {
                        return "BSP";
                    }
                }
            }
        }

        public string StakeText
        {
            get { return this.stake.ToString("N2"); }
        }

        /// <summary>
        /// Back bets show the stake. Lay bets that are not line bets show stake × (odd − 1), for
        /// example 10 at 3.5 gives "25.00". N2 follows the current culture's separators.
        /// </summary>
        public string TotalStake
        {
            get
            {
                double value = 0;
                if (side == Side.BACK)
                    value = stake;
                else
                {
                    if (isLine)
                    {
                        value = stake;
                    }
                    else
                        value = stake * (odd - 1);
                }

                return value.ToString("N2");
            }
        }

        /// <summary>
        /// This mirrors TotalStake. Back bets that are not line bets win stake × (odd − 1), while
        /// lay bets and line bets show the stake.
        /// </summary>
        public string PotencialWinnings
        {
            get
            {
                double value = 0;
                if (side == Side.BACK)
                {
                    if (isLine)
                    {
                        value = stake;
                    }
                    else
                        value = stake * (odd - 1);
                }
                else
                    value = stake;

                return value.ToString("N2");
            }
        }

        public string BetInfo
        {
            get { return string.Format("{0} {1}", side.ToString(), selectionName); }
        }

        public int OddIndex
        {
            get { return oddIndex; }
            // The value is negated to index Tool.BetfairOdds, so a positive or out-of-range value
            // throws. Odd is assigned through its setter, so its notices fire too.
            set
            {
                if (oddIndex != value)
                {
                    oddIndex = value;
                    Odd = Tool.BetfairOdds[-oddIndex];

                    OnPropertyChanged("OddIndex");
                }
            }
        }

        public string SelNameOrderBets
        {
            get { return selNameOrderBets; }
            set
            {
                if (selNameOrderBets != value)
                {
                    selNameOrderBets = value;

                    OnPropertyChanged("SelNameOrderBets");
                }
            }
        }

        public bool IsFirstLine
        {
            get { return isFirstLine; }
            set
            {
                if (isFirstLine != value)
                {
                    isFirstLine = value;

                    OnPropertyChanged("IsFirstLine");
                }
            }
        }

        public bool IsLastLine
        {
            get { return isLastLine; }
            set
            {
                if (isLastLine != value)
                {
                    isLastLine = value;

                    OnPropertyChanged("IsLastLine");
                }
            }
        }

        public bool IsProcessedTO
        {
            get { return isProcessedTO; }
            set { isProcessedTO = value; }
        }

        public bool IsProcessedSL
        {
            get { return isProcessedSL; }
            set { isProcessedSL = value; }
        }

        public bool IsMatchedBet
        {
            get { return isMatchedBet; }
            set { isMatchedBet = value; }
        }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }

        /// <summary>
        /// Changing IsLine raises no notice, although OddText, the money texts and the colours
        /// depend on it.
        /// </summary>
        public bool IsLine
        {
            get { return isLine; }
            set { isLine = value; }
        }

        public string OddColor
        {
            get
            {
                if (side == Side.BACK)
                {
                    if (!isLine)
                        return "#78B6E3";
                    else
                        return "#BA5A5A";
                }
                else
                {
                    if (!isLine)
                        return "#F498AA";
                    else
                        return "#7E8D33";
                }
            }
        }

        public string OddBorder
        {
            get
            {
                if (side == Side.BACK)
                {
                    if (!isLine)
                        return "#4D86A5";
                    else
                        return "#862C31";
                }
                else
                {
                    if (!isLine)
                        return "#BD697E";
                    else
                        return "#4F6000";
                }
            }
        }

        public bool IsOrderClosed
        {
            get { return isOrderClose; }
            set { isOrderClose = value; }
        }

        public bool IsHedgeBet
        {
            get { return isHedgeBet; }
            set { isHedgeBet = value; }
        }

        public string ProcessingId
        {
            get { return id; }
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

        public int TrailingTicks
        {
            get { return trailingTicks; }
            set { trailingTicks = value; }
        }

        public bool TrailingHedge
        {
            get { return trailingHedge; }
            set { trailingHedge = value; }
        }

        public double TPOdd
        {
            get { return tpOdd; }
            set { tpOdd = value; }
        }

        public double SLOdd
        {
            get { return slOdd; }
            set { slOdd = value; }
        }

        public double AlertStake
        {
            get { return alertStake; }
            set { alertStake = value; }
        }

        public string AlertStakeText
        {
            get { return alertStake.ToString("N2"); }
        }
    }
}
