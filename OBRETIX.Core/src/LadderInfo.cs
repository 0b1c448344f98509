/*
 * Holds the state of one odds level for WPF binding: back and lay volumes at an odd, traded
 * volume, the user's open back and lay stakes, and a queue estimate shown when a side's volume is
 * zero. Setters store a field and raise PropertyChanged for the derived text, colour and
 * visibility properties that read it, and the view recomputes those on demand. Positive virtual
 * back and lay values override the real volumes through BackValue and LayValue, which the back and
 * lay displays and the queue caps use. Two one-shot threading timers drive transient state: one
 * clears the recent-traded flash a second after it changes, the other advances a bet-delay
 * progress value every 100 ms until the delay ends. SetMatched feeds traded volume into the queue
 * estimate, and Dispose resets bet state and detaches listeners.
 */
using System;
using System.Windows;
using Timer = System.Threading.Timer;
using System.ComponentModel;
using BFTO = OBRETIX.BetfairAPI.TO;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace OBRETIX.Core.TO
{
    public class LadderInfo : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged on the calling thread; timer callbacks reach here from
        /// thread-pool threads, so listeners can be notified off the UI thread.
        /// </summary>
        private void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDisposable        
        /// <summary>
        /// Guarded by disposedValue so repeated Dispose calls do nothing; only the disposing path
        /// resets state through ClearAll.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.ClearAll();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza em 'Dispose(bool disposing)'.
            Dispose(disposing: true);
        }
        #endregion

        /// <summary>
        /// Both timers start stopped and run only once NowMatched changes or IsBetDelay is set.
        /// previousBack and previousLay start equal to the opening prices.
        /// </summary>
        public LadderInfo(double hedge, double lay, double odd, double back, double matched, Options options, double bfCommission, bool isLine, Boolean percentagePL, Double percentagePLStake)
        {
            this.hedge = hedge;
            this.lay = lay;
            this.odd = odd;
            this.back = back;
            this.matched = matched;

            // Starts with no queue estimate, no open stakes on either side, both persistence types
            // LAPSE and no tick-offset or stop-loss flags, the same state ClearAll restores.
            this.queue = 0;
            this.queueMatched = 0;
            this.queueSide = BFTO.Side.BACK;
            this.openLayStakes = 0;
            this.openBackStakes = 0;
            this.persistenceTypeBack = BFTO.PersistenceType.LAPSE;
            this.persistenceTypeLay = BFTO.PersistenceType.LAPSE;            
            this.hasTickOffsetBetsBack = false;
            this.hasTickOffsetBetsLay = false;
            this.hasStopLossBetsBack = false;
            this.hasStopLossBetsLay = false;
            this.betIds = new List<String>();
            this.previousBack = back;
            this.previousLay = lay;
            this.nowMatched = 0;
            // Same colour SetMatched picks for direction 0.
            this.nowMatchedColor = "#EAE722";
            this.options = options;
            this.bfCommission = bfCommission;

            this.isBetDelay = false;
            // betDelayEnd starts at construction time, so IsBetDelay cannot start the delay timer
            // until BetDelayEnd is moved into the future.
            this.betDelayEnd = DateTime.Now;
            this.betDelayMax = 0;
            this.betDelayValue = 0;
            this.betDelaySide = BFTO.Side.BACK;

            this.betDelayTimer = new Timer(new System.Threading.TimerCallback(BetDelayCallback), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            this.matchedTimer = new Timer(new System.Threading.TimerCallback(this.MatchedCallback), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            this.chart = new ObservableCollection<LadderChart>();

            this.hasProfitLossPercentage = false;
            this.profitLossLiability = 0;

            this.oddColor = "#243875";
            this.oddStakesColor = "#243875";
            this.oddForeground = "White";

            this.marketStatus = BFTO.MarketStatus.OPEN;

            this.isLine = isLine;
            this.processingStakes = 0;
            this.hasBets = Visibility.Hidden;

            this.virtualBack = 0;
            this.virtualLay = 0;

            this.percentagePL = percentagePL;
            this.percentagePLStake = percentagePLStake;

            // Registration is queued asynchronously on the application dispatcher, so
            // Application.Current must exist and the chart collection is synchronized only once
            // the UI thread runs this; WPF then takes _lockChart when it reads the collection, so
            // writers on other threads must lock the same static object, which every instance
            // shares.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BindingOperations.EnableCollectionSynchronization(chart, _lockChart);
            }));
        }
     
        private Boolean disposedValue;
        private Double hedge;
        private Double lay;
        private Double odd;
        private Double back;
        private Double matched;
        /// <summary>
        /// Shown in BackText or LayText when that side's volume is zero; 0 or less means no
        /// estimate.
        /// </summary>
        private Double queue;
        /// <summary>
        /// Traded volume at the moment queue last changed; SetMatched subtracts half of the volume
        /// traded since then.
        /// </summary>
        private Double queueMatched;
        private BFTO.Side queueSide;
        private Double openLayStakes;
        private Double openBackStakes;
        private BFTO.PersistenceType persistenceTypeBack;
        private BFTO.PersistenceType persistenceTypeLay;
        private bool hasTickOffsetBetsBack;
        private bool hasTickOffsetBetsLay;
        private bool hasStopLossBetsBack;
        private bool hasStopLossBetsLay;
        private Double previousBack;
        private Double previousLay;
        /// <summary>
        /// May be null; HedgeText then applies no commission.
        /// </summary>
        private Options options;
        /// <summary>
        /// Multiplier applied to positive hedge values in HedgeText when options enables
        /// commission.
        /// </summary>
        private Double bfCommission;

        public Double Hedge {
            get {
                return this.hedge;
            }
            set {
                // Notifies only the derived HedgeColor and HedgeText, not Hedge itself.
                if (this.hedge != value)
                {
                    this.hedge = value;                    
                    OnPropertyChanged("HedgeColor");
                    OnPropertyChanged("HedgeText");
                }
            }
        }

        public String HedgeColor
        {
            get
            {
                // Rounds to two decimals before comparing, so a hedge of 0.004 counts as zero and
                // gets the neutral colour, while -0.006 rounds to -0.01 and gets the negative one.
                return Math.Round(this.hedge, 2) > 0 ? "#5AB964" : (Math.Round(this.hedge, 2) < 0 ? "#ED1B2E" : "#463F3D");
            }
        }

        public String HedgeText
        {
            get
            {
                // Positive hedges are multiplied by bfCommission when options.HasBetfairCommission
                // is set; with percentagePL the result is divided by percentagePLStake and scaled
                // by 100. E.g. hedge 10, factor 0.95, stake 50: 10 × 0.95 = 9.5, then 9.5 / 50 ×
                // 100 = "19.00". Negative hedges skip the commission step.
                return ((this.options != null && this.options.HasBetfairCommission && this.hedge > 0 ? (this.hedge * this.bfCommission) : this.hedge) / (this.percentagePL ? this.percentagePLStake : 1) * (this.percentagePL ? 100 : 1)).ToString("N2");
            }
        }

        public Double Back {
            get {
                // Returns the virtual back volume when one is set, not necessarily the value last
                // assigned here.
                return this.BackValue;
            }
            set {
                // Compares against the raw back field, so an update is processed even while a
                // virtual value hides it.
                if (this.back != value)
                {
                    this.previousBack = this.back;
                    this.back = value;
                   
                    OnPropertyChanged("BackText");
                    OnPropertyChanged("BackBackground");
                    OnPropertyChanged("BackQueueForeground");
                    OnPropertyChanged("InvertedLayBackground");

                    // If a back-side queue now exceeds the visible back volume it is pulled down
                    // to that volume less the open back stakes, e.g. BackValue 80, open back 20,
                    // queue 120 becomes 60.
                    if (this.queueSide == BFTO.Side.BACK && this.queue > this.BackValue)
                    {
                        this.Queue = this.BackValue - this.openBackStakes;
                    }
                }
            }
        }

        public Double Odd {
            get {
                return this.odd;
            }
            set {
                // Stored without raising PropertyChanged, so bound OddText does not update from
                // this setter.
                this.odd = value;
               
            }
        }

        public String OddText {
            get {
                if (!this.isLine)
                {
                    // Decimal places shrink as the odd grows: below 4 two places (3.456 gives
                    // "3.46"), below 20 one place (12.34 gives "12.3"), otherwise none (25.6 gives
                    // "26"); commas are turned into dots so cultures with a comma separator still
                    // show a dot.
                    return (this.odd < 4.0 ? string.Format("{0:0.00}", this.odd) : (this.odd < 20.0 ? string.Format("{0:0.0}", this.odd) : string.Format("{0:0}", this.odd))).Replace(",", ".");
                }
                else {
                    // Line odds use the default ToString with full precision, only swapping a
                    // comma separator for a dot.
                    return this.odd.ToString().Replace(",", ".");
                }
            }
        }

        public Double Lay {
            get {
                return this.LayValue;
            }
            set {
                if (this.lay != value)
                {
                    this.previousLay = this.lay;
                    this.lay = value;
                    
                    OnPropertyChanged("LayText");
                    OnPropertyChanged("LayBackground");
                    OnPropertyChanged("LayQueueForeground");
                    OnPropertyChanged("InvertedBackBackground");

                    // Mirror of the back cap for a lay-side queue, using LayValue and the open lay
                    // stakes.
                    if (this.queueSide == BFTO.Side.LAY && this.queue > this.LayValue)
                    {
                        this.Queue = this.LayValue - this.openLayStakes;
                    }                  
                }
            }
        }

        public Double BFCommission
        {
            get
            {
                return this.bfCommission;
            }
            set
            {
                // Stored without notification; HedgeText uses the new factor on its next read.
                this.bfCommission = value;
               
            }
        }        

        private String nowMatchedColor;
        public String NowMatchedColor {
            get {
                return this.nowMatchedColor;
            }
            set {
                if (this.nowMatchedColor != value)
                {
                    this.nowMatchedColor = value;
                    
                    OnPropertyChanged("NowMatchedColor");
                }
            }
        }

        public Boolean HasMatched {
            get {
                // Strictly greater than 1, so a flash of exactly 1 does not count as matched.
                return this.nowMatched > 1;
            }
        }

        /// <summary>
        /// Public as a field as well as through the property; writing the field directly skips the
        /// notifications and the reset timer.
        /// </summary>
        public Double nowMatched;
        public Double NowMatched {
            get {
                return this.nowMatched;
            }
            set {
                if (this.nowMatched != value)
                {
                    this.nowMatched = value;
                    
                    OnPropertyChanged("NowMatchedText");
                    OnPropertyChanged("HasMatched");

                    // Each change re-arms the one-shot timer for one second from now; when it
                    // fires, MatchedCallback sets 0, which changes the value once more and re-arms
                    // it, and the following firing finds 0 already and stops.
                    this.matchedTimer.Change(1000, -1);
                }
            }
        }

        public String NowMatchedText {
            get {
                return this.nowMatched.ToString("N0");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; any exception, including one thrown by a PropertyChanged
        /// listener, is swallowed here.
        /// </summary>
        private void MatchedCallback(Object state) {
            try
            {
                this.NowMatched = 0;
            }
            catch { }
        }

        private BFTO.MarketStatus marketStatus;
        /// <summary>
        /// No change notification is raised for this value.
        /// </summary>
        public BetfairAPI.TO.MarketStatus MarketStatus {
            get {
                return this.marketStatus;
            }
            set {
                this.marketStatus = value;
            }
        }

        public Double Matched {
            get {
                return this.matched;
            }
            set {
                if (this.matched != value)
                {
                    this.matched = value;
                   
                    OnPropertyChanged("Matched");
                    OnPropertyChanged("MatchedText");
                }
            }
        }

        /// <summary>
        /// direction picks the flash colour: 0, -1, or any other value each give a different
        /// colour. The flash shows the increase since the last update. For example, 500 rising to
        /// 650 shows 150. When the previous volume is 0 the flash shows 0 rather than the whole
        /// volume.
        /// </summary>
        public void SetMatched(Double matched, Int32 direction)
        {            
            if (this.matched != matched) {
                this.NowMatchedColor = direction == 0 ? "#EAE722" : (direction == -1 ? "#99C885" : "#E95652");
                this.NowMatched = this.matched > 0 ? (matched - this.matched) : 0;
            }

            // Updated only after the flash delta above is computed from the old volume, and before
            // the queue step below, which needs the new volume.
            this.Matched = matched;
            
            // Every positive queue loses half of the volume traded since queueMatched; e.g. queue
            // 100, queueMatched 500, matched 560 gives 100 - 30 = 70, and the Queue setter then
            // snapshots 560 into queueMatched. If nothing traded, the queue is unchanged and the
            // snapshot is not refreshed.
            if (this.queue > 0)
            {
                this.Queue = this.Queue - ((this.matched - this.queueMatched) / 2);

                // The reduced queue is then capped the same way the Back and Lay setters cap it.
                if (this.queueSide == BFTO.Side.BACK && this.queue > this.BackValue)
                {
                    this.Queue = this.BackValue - this.openBackStakes;
                }
                else if (this.queueSide == BFTO.Side.LAY && this.queue > this.LayValue)
                {
                    this.Queue = this.LayValue - this.openLayStakes;
                }
            }
        }

        public String MatchedText {
            get {
                // Zero or negative volume shows blank instead of "0".
                return this.matched <= 0 ? String.Empty : this.matched.ToString("N0");
            }
        }

        public Double Queue {
            get {
                return this.queue;
            }
            set {
                if (this.queue != value)
                {
                    this.queue = value;
                    // Snapshots traded volume whenever the queue changes, giving SetMatched its
                    // baseline for the next reduction.
                    this.queueMatched = this.matched;
                    
                    // Both sides' texts and foregrounds are notified because BackText and LayText
                    // each fall back to showing the queue when their own volume is zero.
                    OnPropertyChanged("BackText");
                    OnPropertyChanged("BackQueueForeground");
                    OnPropertyChanged("LayText");
                    OnPropertyChanged("LayQueueForeground");
                }
            }
        }

        public BFTO.Side QueueSide
        {
            get {
                return this.queueSide;
            }
            // Raises no notification; the side only matters to the next cap in a setter or in
            // SetMatched.
            set {
                if (this.queueSide != value)
                {
                    this.queueSide = value;
                    
                }
            }
        }

        public BFTO.PersistenceType PersistenceTypeBack
        {
            get {
                return this.persistenceTypeBack;
            }
            set {
                if (this.persistenceTypeBack != value)
                {
                    this.persistenceTypeBack = value;
                   
                    OnPropertyChanged("StakeBackBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public BFTO.PersistenceType PersistenceTypeLay
        {
            get {
                return this.persistenceTypeLay;
            }
            // Changing persistence notifies the stake backgrounds that test for PERSIST.
            set {
                if (this.persistenceTypeLay != value)
                {
                    this.persistenceTypeLay = value;                   
                    
                    OnPropertyChanged("StakeLayBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public Boolean HasPersistenceBack {
            get {
                return this.persistenceTypeBack == BFTO.PersistenceType.PERSIST;
            }
        }

        public Boolean HasPersistenceLay {
            get {
                return this.persistenceTypeLay == BFTO.PersistenceType.PERSIST;
            }
        }

        public Double OpenLayStakes {
            get {
                return this.openLayStakes;
            }
            set {
                if (this.openLayStakes != value)
                {
                    // When lay stakes appear with no queue running, the queue starts on the back
                    // side at the full visible back volume (back 300 gives queue 300), or 0 if
                    // there is none. This runs before the new stake is stored, so the test reads
                    // the old value.
                    if (this.openLayStakes <= 0 && this.queue <= 0)
                    {
                        this.queueSide = BFTO.Side.BACK;
                        Double backValue = this.BackValue;
                        this.Queue = backValue <= 0 ? 0 : backValue;
                    }

                    // Stored rounded to two decimals, e.g. 10.004 becomes 10.
                    this.openLayStakes = Math.Round(value, 2);                  

                    OnPropertyChanged("OpenLayStakesText");
                    OnPropertyChanged("OpenAllStakesText");
                    OnPropertyChanged("StakeAllBackground");

                    // Once no lay stake remains the queue estimate is dropped entirely, whichever
                    // side it was on.
                    if (this.openLayStakes <= 0)
                    {
                        this.Queue = 0;
                    }
                }
            }
        }

        public String OpenLayStakesText {
            get {
                return this.openLayStakes <= 0 ? String.Empty : this.openLayStakes.ToString("N0");
            }
        }

        public Double OpenBackStakes
        {
            get {
                return this.openBackStakes;
            }
            set {
                if (this.openBackStakes != value)
                {
                    // Mirror of the lay case: new back stakes start a queue on the lay side at the
                    // visible lay volume.
                    if (this.openBackStakes <= 0 && this.queue <= 0)
                    {
                        this.queueSide = BFTO.Side.LAY;
                        var layValue = this.LayValue;
                        this.Queue = layValue <= 0 ? 0 : layValue;
                    }

                    this.openBackStakes = Math.Round(value, 2);                   

                    OnPropertyChanged("OpenBackStakesText");                   
                    OnPropertyChanged("OpenAllStakesText");                    
                    OnPropertyChanged("StakeAllBackground");

                    if (this.openBackStakes <= 0)
                    {
                        this.Queue = 0;
                    }
                }
            }
        }

        public String OpenBackStakesText {
            get {
                return this.openBackStakes <= 0 ? String.Empty : this.openBackStakes.ToString("N0");
            }
        }

        public bool HasTickOffsetBetsBack {
            get {
                return hasTickOffsetBetsBack;
            }
            set {
                // Each of the four bet flags notifies its own side's background plus the combined
                // one.
                if (hasTickOffsetBetsBack != value)
                {
                    hasTickOffsetBetsBack = value;
                  
                    OnPropertyChanged("StakeBackBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public bool HasTickOffsetBetsLay {
            get {
                return hasTickOffsetBetsLay;
            }
            set {
                if (hasTickOffsetBetsLay != value)
                {
                    hasTickOffsetBetsLay = value;
                    
                    OnPropertyChanged("StakeLayBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public bool HasStopLossBetsBack {
            get {
                return hasStopLossBetsBack;
            }
            set {
                if (hasStopLossBetsBack != value)
                {
                    hasStopLossBetsBack = value;
                    
                    OnPropertyChanged("StakeBackBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public bool HasStopLossBetsLay {
            get {
                return hasStopLossBetsLay;
            }
            set {
                if (hasStopLossBetsLay != value)
                {
                    hasStopLossBetsLay = value;
                    
                    OnPropertyChanged("StakeLayBackground");
                    OnPropertyChanged("StakeAllBackground");
                }
            }
        }

        public String OpenAllStakesText {
            get {
                // Sum of both sides; blank when the total is 0 or less, e.g. 20 back and 15 lay
                // show "35".
                return (this.openBackStakes + this.openLayStakes) <= 0 ? String.Empty : (this.openBackStakes + this.openLayStakes).ToString("N0");
            }
        }

        public Boolean HasPersistenceAll
        {
            get
            {
                // Combined flags are computed on read and have no notifications of their own.
                return this.HasPersistenceBack || this.HasPersistenceLay;
            }
        }

        public Boolean HasTickOffsetBetsAll
        {
            get
            {
                return this.HasTickOffsetBetsBack || this.HasTickOffsetBetsLay;
            }
        }

        public Boolean HasStopLossBetsAll
        {
            get
            {
                return this.HasStopLossBetsBack || this.HasStopLossBetsLay;
            }
        }

        private List<String> betIds;
        public List<String> BetIds {
            get {
                return this.betIds;
            }
            set {
                this.betIds = value;
            }
        }

        /// <summary>
        /// Appends to whichever list BetIds currently holds, skipping ids already present; Contains
        /// is a linear scan.
        /// </summary>
        public void BetIdsAdd(String betId, BFTO.Side side) {            
            if (!this.betIds.Contains(betId))
            {
                this.betIds.Add(betId);
            }
        }

        private Boolean isBetDelay;
        public Boolean IsBetDelay
        {
            get
            {
                return this.isBetDelay;
            }
            set
            {
                // Notifies all four progress visibilities on every assignment, even when the value
                // is unchanged.
                this.isBetDelay = value;

                OnPropertyChanged("HasProgressBetBack");
                OnPropertyChanged("HasProgressBetLay");
                OnPropertyChanged("HasProgressBetAll");
                OnPropertyChanged("HasProgressBetHedge");

                // The progress timer starts only if BetDelayEnd is already in the future, so set
                // BetDelayEnd and BetDelayMax before setting this to true.
                if (this.betDelayEnd > DateTime.Now)
                {
                    this.betDelayTimer.Change(100, -1);
                }
            }
        }
        
        private DateTime betDelayEnd;
        public DateTime BetDelayEnd
        {
            get
            {
                return this.betDelayEnd;
            }
            set
            {
                if (this.betDelayEnd != value)
                {
                    this.betDelayEnd = value;
                }
            }
        }

        private Int32 betDelayMax;
        /// <summary>
        /// Same unit as the milliseconds subtracted from it in BetDelayCallback.
        /// </summary>
        public Int32 BetDelayMax
        {
            get
            {
                return this.betDelayMax;
            }
            set
            {
                if (this.betDelayMax != value)
                {
                    this.betDelayMax = value;
                    OnPropertyChanged("BetDelayMax");
                }
            }
        }

        private Int32 betDelayValue;
        public Int32 BetDelayValue
        {
            get
            {
                return this.betDelayValue;
            }
            set
            {
                if (this.betDelayValue != value)
                {
                    this.betDelayValue = value;
                    OnPropertyChanged("BetDelayValue");
                }
            }
        }

        private BFTO.Side betDelaySide;
        public BFTO.Side BetDelaySide
        {
            get
            {
                return this.betDelaySide;
            }
            set
            {
                if (this.betDelaySide != value)
                {
                    this.betDelaySide = value;

                    OnPropertyChanged("HasProgressBetBack");
                    OnPropertyChanged("HasProgressBetLay");
                    OnPropertyChanged("HasProgressBetAll");
                    OnPropertyChanged("HasProgressBetHedge");
                }
            }
        }

        private Timer betDelayTimer;
        private void BetDelayCallback(Object state)
        {
            try
            {
                // Progress counts up: BetDelayValue is BetDelayMax minus the milliseconds left,
                // e.g. max 5000 with 3200 ms left gives 1800. The timer is re-armed as a 100 ms
                // one-shot on each pass.
                TimeSpan ts = this.betDelayEnd.Subtract(DateTime.Now);

                if (ts.TotalMilliseconds > 0 && this.isBetDelay)
                {
                    this.BetDelayValue = this.betDelayMax - (Int32)ts.TotalMilliseconds;
                    this.betDelayTimer.Change(100, -1);
                }
                else
                {
                    // Clears the flag through the property so the progress visibilities are
                    // notified, then stops the timer; the stop must come second, because the
                    // setter re-arms the timer when BetDelayEnd is still ahead.
                    this.IsBetDelay = false;
                    this.betDelayTimer.Change(-1, -1);
                }
            }
            catch { }
        }

        private Timer matchedTimer;
        

        private ObservableCollection<LadderChart> chart;
        public ObservableCollection<LadderChart> Chart {
            get {
                return chart;
            }
        }

        private static object _lockChart = new object();

        private Boolean hasProfitLossPercentage;
        public Boolean HasProfitLossPercentage
        {
            get
            {
                return this.hasProfitLossPercentage;
            }
            set
            {
                if (this.hasProfitLossPercentage != value)
                {
                    this.hasProfitLossPercentage = value;
                }
            }
        }

        private Double profitLossLiability;
        public Double ProfitLossLiability
        {
            get
            {
                return this.profitLossLiability;
            }
            set
            {
                if (this.profitLossLiability != value)
                {
                    this.profitLossLiability = value;
                }
            }
        }

        public Visibility HasProgressBetBack {
            get {
                // Each bet-delay visibility shows only while isBetDelay is true: Back and Lay for
                // their own side, All for any side other than Unknow, Hedge only for Unknow, so
                // All and Hedge are never visible together. Hidden keeps the element's layout
                // space.
                return this.isBetDelay && this.betDelaySide == BFTO.Side.BACK ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility HasProgressBetLay {
            get {
                return this.isBetDelay && this.betDelaySide == BFTO.Side.LAY ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility HasProgressBetAll
        {
            get
            {
                return this.isBetDelay && this.betDelaySide != BFTO.Side.Unknow ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility HasProgressBetHedge
        {
            get
            {
                return this.isBetDelay && this.betDelaySide == BFTO.Side.Unknow ? Visibility.Visible : Visibility.Hidden;
            }
        }

        #region Stake Colors
        public String StakeBackBackground
        {
            get
            {
                // Priority is stop-loss, then tick offset, then persistence, so a side with both a
                // stop-loss and a persistent bet takes the stop-loss colour.
                return this.hasStopLossBetsBack ? "#ED1B2E" : (this.hasTickOffsetBetsBack ? "#5AB964" : (this.persistenceTypeBack == BFTO.PersistenceType.PERSIST ? "#FBF073" : "White"));
            }
        }
        public String StakeLayBackground
        {
            get
            {
                return this.hasStopLossBetsLay ? "#ED1B2E" : (this.hasTickOffsetBetsLay ? "#5AB964" : (this.persistenceTypeLay == BFTO.PersistenceType.PERSIST ? "#FBF073" : "White"));
            }
        }
        public String StakeAllBackground
        {
            get
            {
                // Combines both sides with the same priority, then falls back to open lay stakes,
                // then open back stakes, and is Transparent when nothing applies; lay is tested
                // before back, so a row with both shows the lay colour.
                return this.hasStopLossBetsBack || this.hasStopLossBetsLay ? "#ED1B2E" : (this.hasTickOffsetBetsBack || this.hasTickOffsetBetsLay ? "#5AB964" : (this.persistenceTypeBack == BFTO.PersistenceType.PERSIST || this.persistenceTypeLay == BFTO.PersistenceType.PERSIST ? "#FBF073" : (this.openLayStakes > 0 ? "#F498AA" : (this.openBackStakes > 0 ? "#78B6E3" : "Transparent"))));
            }
        }
        #endregion

        public String BackText
        {
            get
            {
                // When the visible back volume is 0 but a queue exists the queue figure is shown
                // instead, e.g. back 0 with queue 150 shows "150"; otherwise 0 or less shows
                // blank.
                return this.BackValue == 0 && this.queue > 0 ? this.queue.ToString("N0") : (this.BackValue <= 0 ? String.Empty : this.BackValue.ToString("N0"));
            }
        }

        public String BackBackground
        {
            get
            {
                // Picks one of four colours from two tests: whether the visible back volume is
                // zero, and whether isLine is set.
                return this.BackValue == 0 ? (!this.isLine ? "#B7D6F0" : "#EF8987") : (!this.isLine ? "#78B6E3" : "#BA5A5A");
            }
        }

        public String LayText
        {
            get
            {
                // Mirror of BackText for the lay side, e.g. lay 0 with queue 150 shows "150".
                return this.LayValue == 0 && this.queue > 0 ? this.queue.ToString("N0") : (this.LayValue <= 0 ? String.Empty : this.LayValue.ToString("N0"));
            }
        }

        public String LayBackground
        {
            get
            {
                return this.LayValue == 0 ? (!this.isLine ? "#FAD0D8" : "#AFBD62") : (!this.isLine ? "#F498AA" : "#7E8D33");
            }
        }

        public String BackQueueForeground
        {
            get
            {
                // Uses the alternative foreground only in the case where BackText is showing the
                // queue rather than a volume.
                return this.BackValue != 0 || this.queue <= 0 ? "#463F3D" : "#88807E";
            }
        }

        public String LayQueueForeground
        {
            get
            {
                return this.LayValue != 0 || this.queue <= 0 ? "#463F3D" : "#88807E";
            }
        }

        public String InvertedBackBackground
        {
            get
            {
                // Reads the lay volume although it colours a back cell, which is why the Lay and
                // VirtualLay setters notify this property.
                return this.LayValue != 0 ? "#78B6E3" : "#B7D6F0";
            }
        }

        public String InvertedLayBackground
        {
            get
            {
                // Counterpart reading the back volume; notified by the Back and VirtualBack
                // setters.
                return this.BackValue != 0 ? "#F498AA" : "#FAD0D8";
            }
        }        

        private String oddColor;
        public String OddColor
        {
            get { return oddColor; }
            set
            {
                if (this.oddColor != value)
                {
                    this.oddColor = value;
                   
                    OnPropertyChanged("OddColor");
                }
            }
        }

        private String oddStakesColor;
        public String OddStakesColor
        {
            get { return oddStakesColor; }
            set
            {
                if (this.oddStakesColor != value)
                {
                    this.oddStakesColor = value;
                    OnPropertyChanged("OddStakesColor");
                }
            }
        }

        private String oddForeground;
        public String OddForeground
        {
            get { return oddForeground; }
            set
            {
                if (this.oddForeground != value)
                {
                    this.oddForeground = value;
                    OnPropertyChanged("OddForeground");
                }
            }
        }

        private Double processingStakes;
        public Double ProcessingStakes
        {
            get { return processingStakes; }
            set
            {
                processingStakes = value;
            }
        }

        public String ProcessingStakesTextBack
        {
            get { return ""; }
        }

        public String ProcessingStakesTextLay
        {
            get { return ""; }
        }

        public String ProcessingStakesTextAll
        {
            get { return ""; }
        }        

        private Visibility hasBets;
        public Visibility HasBets
        {
            get
            {
                return this.hasBets;
            }
            set
            {
                if (this.hasBets != value)
                {
                    this.hasBets = value;
                    OnPropertyChanged("HasBets");
                }
            }
        }

        private Boolean isLine;

        private Double virtualBack;
        public Double VirtualBack
        {
            get
            {
                return this.virtualBack;
            }
            set
            {
                // A positive value overrides the real back volume in BackValue and 0 or less
                // reverts to it; the same cap as in Back then applies.
                if (this.virtualBack != value)
                {
                    this.virtualBack = value;
                    OnPropertyChanged("BackText");
                    OnPropertyChanged("BackBackground");
                    OnPropertyChanged("BackQueueForeground");
                    OnPropertyChanged("InvertedLayBackground");

                    if (this.queueSide == BFTO.Side.BACK && this.queue > this.BackValue)
                    {
                        this.Queue = this.BackValue - this.openBackStakes;
                    }
                }
            }
        }

        private Double virtualLay;
        public Double VirtualLay
        {
            get
            {
                return this.virtualLay;
            }
            set
            {
                if (this.virtualLay != value)
                {
                    this.virtualLay = value;
                    OnPropertyChanged("LayText");
                    OnPropertyChanged("LayBackground");
                    OnPropertyChanged("LayQueueForeground");
                    OnPropertyChanged("InvertedBackBackground");

                    // Lay-side counterpart of VirtualBack, with the same revert-at-zero rule and
                    // the lay cap.
                    if (this.queueSide == BFTO.Side.LAY && this.queue > this.LayValue)
                    {
                        this.Queue = this.LayValue - this.openLayStakes;
                    }
                }
            }
        }

        private Double BackValue
        {
            get
            {
                // A virtual volume counts only when positive; e.g. back 300 with virtual 0 gives
                // 300, with virtual 50 gives 50.
                return this.virtualBack <= 0 ? this.back : this.virtualBack;
            }
        }

        private Double LayValue
        {
            get
            {
                return this.virtualLay <= 0 ? this.lay : this.virtualLay;
            }
        }

        private void ClearAll()
        {
            // Detaching listeners drops the event's references to subscribers. Back, lay, odd,
            // matched, the virtual volumes and the bet-delay state are left as they are.
            this.PropertyChanged = null;
            this.hedge = 0;
            this.queue = 0;
            this.queueMatched = 0;
            this.queueSide = BFTO.Side.BACK;
            this.openLayStakes = 0;
            this.openBackStakes = 0;
            this.persistenceTypeBack = BFTO.PersistenceType.LAPSE;
            this.persistenceTypeLay = BFTO.PersistenceType.LAPSE;
            this.hasTickOffsetBetsBack = false;
            this.hasTickOffsetBetsLay = false;
            this.hasStopLossBetsBack = false;
            this.hasStopLossBetsLay = false;

            this.OnPropertyChanged("HedgeColor");
            this.OnPropertyChanged("HedgeText");
            this.OnPropertyChanged("Hedge");
            this.OnPropertyChanged("OddText");            
            this.OnPropertyChanged("OpenBackStakesText");
            this.OnPropertyChanged("OpenLayStakesText");            
            this.OnPropertyChanged("OpenAllStakesText");            
            this.OnPropertyChanged("HasProgressBetBack");
            this.OnPropertyChanged("HasProgressBetLay");
            this.OnPropertyChanged("HasProgressBetAll");
            this.OnPropertyChanged("HasProgressBetHedge");
            this.OnPropertyChanged("StakeBackBackground");
            this.OnPropertyChanged("StakeLayBackground");
            this.OnPropertyChanged("StakeAllBackground");            
            this.OnPropertyChanged("BackText");
            this.OnPropertyChanged("BackBackground");
            this.OnPropertyChanged("LayText");
            this.OnPropertyChanged("LayBackground");
            this.OnPropertyChanged("BackQueueForeground");
            this.OnPropertyChanged("LayQueueForeground");
            this.OnPropertyChanged("InvertedBackBackground");
            this.OnPropertyChanged("InvertedLayBackground");
            
        }

        private Boolean percentagePL;
        public Boolean PercentagePL
        {
            get
            {
                return this.percentagePL;
            }
            set
            {
                if (this.percentagePL != value)
                {
                    this.percentagePL = value;
                    // Both percentage settings only affect HedgeText, so only it is notified.
                    OnPropertyChanged("HedgeText");
                }
            }
        }

        private Double percentagePLStake;
        public Double PercentagePLStake 
        {
            get
            {
                return this.percentagePLStake;
            }
            set
            {
                if (this.percentagePLStake != value)
                {
                    this.percentagePLStake = value;
                    OnPropertyChanged("HedgeText");
                }
            }
        }
    }
}
