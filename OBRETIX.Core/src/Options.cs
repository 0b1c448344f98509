/*
 * Holds user trading and display settings, with constructor defaults such as a stake of 2 of type
 * STAKE, LAPSE persistence and bet confirmation on. The class is marked Serializable. Clone gives
 * a copy whose markets-by-event dictionary and lists are new, so editing the copy leaves the
 * source unchanged. A few getters repair stored values: MarketsByEvent replaces null with an empty
 * dictionary, and the ladder row height and font size return their defaults when stored as 0.
 */
using System;
using System.Collections.Generic;
using OBRETIX.BetfairAPI.TO;

namespace OBRETIX.Core.TO
{
    [Serializable]
    public class Options : ICloneable
    {
        private double stake;
        private StakeTypeEnum stakeType;
        private PersistenceType persistenceType;

        /// <summary>
        /// Tick offset group: the flag and both the stake and hedge flags start false, and the
        /// value starts at 1.
        /// </summary>
        private bool hasTickOffset;
        private int tickOffsetValue;
        private bool hasTOStake;
        private bool hasTOHedge;

        /// <summary>
        /// Stop-loss group matches the tick offset group: off, with a value of 1 and both the stake
        /// and hedge flags false.
        /// </summary>
        private bool hasStopLoss;
        private int stopLossValue;
        private bool hasSLStake;
        private bool hasSLHedge;

        private bool hasConfirmationBet;
        private bool hasBetfairCommission;

        private bool hasMouseRightButtonBetting;

        /// <summary>
        /// fillOrKill starts at 5, and its setter stores only the absolute value.
        /// </summary>
        private bool hasFillOrKill;
        private int fillOrKill;

        private bool hasAutoCenterLadders;
        private bool hasLadderAlertMatches;

        /// <summary>
        /// The getter never returns null, and Clone copies both the dictionary and each list.
        /// </summary>
        private Dictionary<string, List<string>> marketsByEvent;

        private bool hasBetsActive;
        private bool hasMenuActive;

        /// <summary>
        /// By default the ...InAnotherWindow fields hold the left mouse button and the
        /// ...InSameWindow fields the right, in both the window and view groups.
        /// </summary>
        private MouseClickEnum windowMarketInAnotherWindow;
        private MouseClickEnum windowMarketInSameWindow;
        private bool windowMarketActive;

        private MouseClickEnum viewMarketInAnotherWindow;
        private MouseClickEnum viewMarketInSameWindow;
        private bool viewMarketActive;

        /// <summary>
        /// The constructor sets 19 and 11, and the getters also return these values when the stored
        /// value is 0.
        /// </summary>
        private int rowHeightLadder;
        private int fontSizeLadder;

        private bool hasTrailingStop;

        /// <summary>
        /// hasConfirmationBet, hasAutoCenterLadders, hasLadderAlertMatches, windowMarketActive and
        /// viewMarketActive start true, and every other flag starts false.
        /// </summary>
        public Options()
        {
            this.stake = 2;
            this.stakeType = StakeTypeEnum.STAKE;
            this.persistenceType = OBRETIX.BetfairAPI.TO.PersistenceType.LAPSE;

            this.hasTickOffset = false;
            this.tickOffsetValue = 1;
            this.hasTOStake = false;
            this.hasTOHedge = false;

            this.hasStopLoss = false;
            this.stopLossValue = 1;
            this.hasSLStake = false;
            this.hasSLHedge = false;

            this.hasConfirmationBet = true;
            this.hasBetfairCommission = false;

            this.hasMouseRightButtonBetting = false;

            this.hasBetsActive = false;

            this.hasMenuActive = false;

            this.hasFillOrKill = false;
            this.fillOrKill = 5;

            this.marketsByEvent = new Dictionary<string, List<string>>();

            this.hasAutoCenterLadders = true;
            this.hasLadderAlertMatches = true;

            windowMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
            windowMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
            windowMarketActive = true;

            viewMarketInAnotherWindow = MouseClickEnum.MOUSE_LEFT_BUTTON;
            viewMarketInSameWindow = MouseClickEnum.MOUSE_RIGHT_BUTTON;
            viewMarketActive = true;

            this.rowHeightLadder = 19;
            this.fontSizeLadder = 11;

            this.hasTrailingStop = false;
        }

        /// <summary>
        /// No range or sign check here, unlike FillOrKill.
        /// </summary>
        public double Stake
        {
            get { return stake; }
            set { stake = value; }
        }

        public StakeTypeEnum StakeType
        {
            get { return stakeType; }
            set { stakeType = value; }
        }

        public PersistenceType PersistenceType
        {
            get { return persistenceType; }
            set { persistenceType = value; }
        }

        public bool HasTickOffset
        {
            get { return hasTickOffset; }
            set { hasTickOffset = value; }
        }

        public int TickOffsetValue
        {
            get { return tickOffsetValue; }
            set { tickOffsetValue = value; }
        }

        public bool HasTOStake
        {
            get { return hasTOStake; }
            set { hasTOStake = value; }
        }

        public bool HasTOHedge
        {
            get { return hasTOHedge; }
            set { hasTOHedge = value; }
        }

        public bool HasStopLoss
        {
            get { return hasStopLoss; }
            set { hasStopLoss = value; }
        }

        public int StopLossValue
        {
            get { return stopLossValue; }
            set { stopLossValue = value; }
        }

        public bool HasSLStake
        {
            get { return hasSLStake; }
            set { hasSLStake = value; }
        }

        public bool HasSLHedge
        {
            get { return hasSLHedge; }
            set { hasSLHedge = value; }
        }

        public bool HasConfirmationBet
        {
            get { return hasConfirmationBet; }
            set { hasConfirmationBet = value; }
        }

        public bool HasBetfairCommission
        {
            get { return hasBetfairCommission; }
            set { hasBetfairCommission = value; }
        }

        public bool HasMouseRightButtonBetting
        {
            get
            {
                return hasMouseRightButtonBetting;
            }
            set
            {
                hasMouseRightButtonBetting = value;
            }
        }

        public bool HasBetsActive
        {
            get
            {
                return hasBetsActive;
            }
            set
            {
                hasBetsActive = value;
            }
        }

        public bool HasMenuActive
        {
            get
            {
                return hasMenuActive;
            }
            set
            {
                hasMenuActive = value;
            }
        }

        public bool HasFillOrKill
        {
            get
            {
                return hasFillOrKill;
            }
            set
            {
                hasFillOrKill = value;
            }
        }

        /// <summary>
        /// The setter keeps the magnitude, so -3 is stored as 3; Math.Abs throws OverflowException
        /// for int.MinValue.
        /// </summary>
        public int FillOrKill
        {
            get
            {
                return fillOrKill;
            }
            set
            {
                fillOrKill = Math.Abs(value);
            }
        }

        public bool HasAutoCenterLadders
        {
            get
            {
                return hasAutoCenterLadders;
            }
            set
            {
                hasAutoCenterLadders = value;
            }
        }

        public bool HasLadderAlertMatches
        {
            get
            {
                return hasLadderAlertMatches;
            }
            set
            {
                hasLadderAlertMatches = value;
            }
        }

        public bool ViewMarketActive
        {
            get
            {
                return viewMarketActive;
            }
            set
            {
                viewMarketActive = value;
            }
        }

        public bool WindowMarketActive
        {
            get
            {
                return windowMarketActive;
            }
            set
            {
                windowMarketActive = value;
            }
        }

        public MouseClickEnum WindowMarketInAnotherWindow
        {
            get
            {
                return windowMarketInAnotherWindow;
            }
            set
            {
                windowMarketInAnotherWindow = value;
            }
        }

        public MouseClickEnum WindowMarketInSameWindow
        {
            get
            {
                return windowMarketInSameWindow;
            }
            set
            {
                windowMarketInSameWindow = value;
            }
        }

        public MouseClickEnum ViewMarketInAnotherWindow
        {
            get
            {
                return viewMarketInAnotherWindow;
            }
            set
            {
                viewMarketInAnotherWindow = value;
            }
        }

        public MouseClickEnum ViewMarketInSameWindow
        {
            get
            {
                return viewMarketInSameWindow;
            }
            set
            {
                viewMarketInSameWindow = value;
            }
        }

        /// <summary>
        /// When the field is null, the getter creates and keeps an empty dictionary, so reads never
        /// return null; the setter still accepts null.
        /// </summary>
        public Dictionary<string, List<string>> MarketsByEvent
        {
            get
            {
                if (marketsByEvent == null)
                {
                    this.marketsByEvent = new Dictionary<string, List<string>>();
                }

                return marketsByEvent;
            }
            set
            {
                marketsByEvent = value;
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field, value types by value and references shared. The
        /// dictionary is then rebuilt with the same key comparer and each list is copied, so only
        /// the strings themselves stay shared. A null list value stays null in the copy.
        /// </summary>
        public object Clone()
        {
            try
            {
                Options clone = (Options)MemberwiseClone();
                if (marketsByEvent != null)
                {
                    clone.marketsByEvent = new Dictionary<string, List<string>>(marketsByEvent.Comparer);
                    foreach (KeyValuePair<string, List<string>> entry in marketsByEvent)
                    {
                        clone.marketsByEvent.Add(entry.Key, entry.Value != null ? new List<string>(entry.Value) : null);
                    }
                }

                return clone;
            }
            catch (Exception ee)
            {
                return ee;
            }
        }

        /// <summary>
        /// A stored 0 reads as 19 and the setter accepts 0, so the field and the getter can differ;
        /// any other value, negatives included, is returned as stored.
        /// </summary>
        public int RowHeightLadder
        {
            get
            {
                if (rowHeightLadder == 0)
                    return 19;
                else
                    return rowHeightLadder;
            }
            set { this.rowHeightLadder = value; }
        }

        /// <summary>
        /// Same rule as RowHeightLadder, with 11 as the fallback.
        /// </summary>
        public int FontSizeLadder
        {
            get
            {
                if (fontSizeLadder == 0)
                    return 11;
                else
                    return fontSizeLadder;
            }
            set { this.fontSizeLadder = value; }
        }

        public bool HasTrailingStop
        {
            get { return hasTrailingStop; }
            set { hasTrailingStop = value; }
        }
    }
}
