/*
 * Models one runner of an exchange market for a WPF trading screen: current prices, a ladder of
 * LadderInfo rungs keyed by odd, bet collections and profit figures, with PropertyChanged raised
 * so bindings refresh. The full constructor builds the ladder from the exchange price table or
 * from a line range. It also reads runner metadata such as cloth number, forecast price and stall
 * draw, and queues collection synchronisation on the UI dispatcher. Refresh applies a price
 * snapshot to the rungs, picks the best three back and lay prices, and derives weight of money and
 * chart history. RefreshOpenStakes, the ProcessingBets methods and SetBetMatches layer open
 * orders, in-flight bets and per-rung hedge values over the same rungs, and Dispose clears that
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using OBRETIX.BetfairAPI.TO;
using OBRETIX.FootballBooksAPI.TO;
using OBRETIX.Core.TO.Chart;
using RunnerStatus = OBRETIX.BetfairAPI.TO.RunnerStatus;

namespace OBRETIX.Core.TO
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings pick up price and profit changes, and
    /// IDisposable so a screen can drop a runner's collections, rungs and subscribers in one call.
    /// </summary>
    public class Selection : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Builds a minimal instance holding only the name and an empty processing-bet map. The
        /// ladder, bet collections, metadata and other reference fields stay null, so members that
        /// read them, such as HasBets, HasProfit or Refresh, need an instance from the full
        /// constructor.
        /// </summary>
        public Selection(string name)
        {
            this.name = name;
            // Created here so ProcessingBetsAdd, ProcessingBetsRemove and ProcessingBetsCount work
            // on the minimal instance as well.
            processingBets = new Dictionary<string, double>();
        }

        /// <summary>
        /// Sets every field to a starting value and builds the ladder before Refresh can run, since
        /// Refresh indexes rungs by price. lineRangeInfo chooses both the ladder shape and the text
        /// format of the odds. bfCommission and the percentage settings are copied into each rung,
        /// and inner, middle and outer are the weights Refresh uses for weight of money. marketType
        /// must not be null, because Equals is called on it.
        /// </summary>
        public Selection(long id, string name, string handicap, Dictionary<string, string> metadata, int order, double inner, double middle, double outer, Options options, double bfCommission, MarketLineRangeInfo lineRangeInfo, bool percentagePL, double percentagePLStake, string marketType)
        {
            this.id = id;
            this.name = name;
            this.options = options;
            this.bfCommission = bfCommission;
            this.handicap = handicap;
            this.metadata = metadata;
            status = RunnerStatus.ACTIVE;
            lastPriceMatched = null;
            totalAmountMatched = 0;
            backOdd = null;
            backOdd2 = null;
            backOdd3 = null;
            backValue = 0;
            backValue2 = 0;
            backValue3 = 0;
            layOdd = null;
            layOdd2 = null;
            layOdd3 = null;
            layValue = 0;
            layValue2 = 0;
            layValue3 = 0;
            profit = 0;
            sessionProfit = 0;
            wom = 0;
            avgOdd = 0;
            level = 0;
            whatIfProfit = 0;
            whatIfProfitLose = 0;
            profitIfLose = 0;
            showWhatIf = false;
            totalBets = 0;
            automatizations = new List<BetAuto>();
            profitType = ProfitTypeEnum.HEDGE;
            netStake = 0;
            stopLossBets = new List<Bet>();
            hasLadderActive = false;
            hasHedge = false;
            betRelationships = new List<BetRelationship>();
            betfairChartImage = null;
            // The two bet collections are ObservableCollections so bindings see adds and removes;
            // they and three of the lists are registered for cross-thread synchronisation at the
            // end of the constructor.
            unmatchedBets = new ObservableCollection<Bet>();
            bets = new ObservableCollection<Bet>();
            jockeyImage = null;
            netStakeSelected = false;
            marketStatus = MarketStatus.OPEN;
            betfairPL = 0;
            // backStakes and layStakes cache the unmatched data per price from the previous
            // RefreshOpenStakes call; they start empty, so the first call has nothing to clear.
            backStakes = new Dictionary<double, UnmatchedData>();
            layStakes = new Dictionary<double, UnmatchedData>();
            isHedge = false;
            this.percentagePL = percentagePL;
            this.percentagePLStake = percentagePLStake;
            this.lineRangeInfo = lineRangeInfo;
            // Rungs are keyed by their odd. Refresh, RefreshOpenStakes and ProcessingBetsAdd look
            // rungs up with prices rounded to two places, so keys have to match those values
            // exactly.
            ladderData = new Dictionary<double, LadderInfo>();
            if (this.lineRangeInfo == null)
            {
                // Without a line range there is one rung per price in Tool.InvertedBetfairOdds,
                // added in that list's order.
                foreach (var item in Tool.InvertedBetfairOdds)
                {
                    var ladderInfo = new LadderInfo(0, 0, item, 0, 0, this.options, this.bfCommission, false, this.percentagePL, this.percentagePLStake);
                    // Each rung is hooked to LadderInfoChanged so a change in its matched volume
                    // re-notifies MaxMatched.
                    ladderInfo.PropertyChanged += LadderInfoChanged;
                    ladderData.Add(item, ladderInfo);
                }
            }
            else
            {
                // Line markets walk from MaxUnitValue down to MinUnitValue in Interval steps: max
                // 3.5, min 0.5 and interval 0.5 give seven rungs 3.5, 3.0 … 0.5. Interval must be
                // positive for the loop to end, and two steps that round to the same key make Add
                // throw.
                for (var line = this.lineRangeInfo.MaxUnitValue; line >= this.lineRangeInfo.MinUnitValue; line = line - this.lineRangeInfo.Interval)
                {
                    // Repeated subtraction of a fractional interval drifts (0.1 steps produce
                    // values such as 0.30000000000000004), so each key is rounded to two places to
                    // match the rounded prices used for lookups.
                    var decimalLine = Math.Round(line, 2);
                    var ladderInfo = new LadderInfo(0, 0, decimalLine, 0, 0, this.options, this.bfCommission, true, this.percentagePL, this.percentagePLStake);
                    ladderInfo.PropertyChanged += LadderInfoChanged;
                    ladderData.Add(decimalLine, ladderInfo);
                }
            }
            handicapText = handicap;
            // For goal-line markets the handicap is appended to the name, so "Name" with handicap
            // "2.5" becomes "Name 2.5" and runners sharing a name on different lines can be told
            // apart.
            if (marketType.Equals("EX_GOAL_LINES"))
                this.name = this.name + " "+ handicapText;

            isSelected = false;
            oddField = 0;
            isOddSelected = false;
            selectedOdd = 0;
            selectedSide = Side.BACK;
            multiBetStake = 0;
            multiBetOdd = 0;
            multiBetMatchedColor = string.Empty;
            multiBetMatched = 0;
            pips = new List<Pip>();
            isFavorite = false;
            favoriteOdd = 0;
            number = 0;
            // The cloth number comes from CLOTH_NUMBER when present. Otherwise a positive integer
            // before the first dot in the name is taken and stripped, so "7. Runner" gives number
            // 7 and name "Runner". A zero or non-numeric prefix leaves the name alone, and a
            // non-numeric CLOTH_NUMBER throws inside the try, leaving number at 0.
            try
            {
                if (this.metadata != null && this.metadata.ContainsKey("CLOTH_NUMBER"))
                {
                    number = Convert.ToInt32(this.metadata["CLOTH_NUMBER"]);
                }
                else
                {
                    var itemNumber = 0;
                    if (!string.IsNullOrEmpty(this.name) && this.name.Contains(".") && int.TryParse(this.name.Substring(0, this.name.IndexOf(".")), out itemNumber) && itemNumber > 0)
                    {
                        this.name = this.name.Substring(this.name.IndexOf(".") + 1).Trim();
                        number = itemNumber;
                    }
                }
            }
            catch { }

            jockeyName = string.Empty;
            forecastOdd = string.Empty;
            imageUrl = string.Empty;
            stallDraw = 0;
            if (this.metadata != null)
            {
                jockeyName = this.metadata.ContainsKey("JOCKEY_NAME") ? this.metadata["JOCKEY_NAME"] : string.Empty;
                // The forecast price arrives as a fraction and becomes decimal odds by numerator /
                // denominator + 1, so 5 over 2 gives 3.5. A denominator of 0 yields 0. These
                // conversions are outside any try, so a non-numeric value propagates out of the
                // constructor.
                if (this.metadata.ContainsKey("FORECASTPRICE_DENOMINATOR") && this.metadata.ContainsKey("FORECASTPRICE_NUMERATOR"))
                {
                    var denominator = Convert.ToInt32(metadata["FORECASTPRICE_DENOMINATOR"], CultureInfo.InvariantCulture);
                    var numerator = Convert.ToDouble(metadata["FORECASTPRICE_NUMERATOR"], CultureInfo.InvariantCulture);
                    fOdd = denominator > 0 ? (numerator / denominator) + 1 : 0;
                    forecastOdd = Tool.OddText(fOdd);
                }
                // The silk image address is built only when COLOURS_FILENAME is present; HasNumber
                // needs it to be non-empty.
                imageUrl = this.metadata.ContainsKey("COLOURS_FILENAME") ? string.Format(@"http://content-cache.betfair.com/feeds_images/Horses/SilkColours/{0}", this.metadata["COLOURS_FILENAME"]) : string.Empty;

                // A non-numeric STALL_DRAW is swallowed by the catch, leaving stallDraw at 0,
                // which StallDrawText shows as empty.
                try { stallDraw = this.metadata.ContainsKey("STALL_DRAW") ? Convert.ToInt32(this.metadata["STALL_DRAW"]) : 0; } catch { }
            }
            isLevel = false;
            isPersistBack = false;
            isPersistLay = false;
            isPersistAll = false;
            horseRefIndex = 0;
            horseMinIndex = 1000;
            stake = 0;
            this.order = order;
            betsOddBack = 0;
            betsStakeBack = 0;
            betsOddLay = 0;
            betsStakeLay = 0;
            // The ladder auto-centres on odds 2 until Refresh has both best prices to compute a
            // midpoint.
            hasLadderAutoCenter = true;
            ladderAutoCenterOdd = 2;
            isMarketActive = true;
            this.inner = inner;
            this.middle = middle;
            this.outer = outer;
            isAuto = false;
            hasProfitLossPercentage = false;
            profitLossLiability = 0;
            whatIfProfitLossLiability = 0;
            isFirstTime = true;
            virtualBack = new ConcurrentDictionary<double, double>();
            virtualLay = new ConcurrentDictionary<double, double>();
            odds = new List<double>();
            manualActivate = false;
            matchedBack = new Dictionary<double, double>();
            matchedLay = new Dictionary<double, double>();
            profitAux = 0;
            profitIfLoseAux = 0;
            avgWom = new List<double>();
            refOdd = 0;
            hasMartingale = false;
            martingaleSide = Side.BACK;
            totalEqualsProfit = 0;
            totalEqualsProfitAux = 0;
            lastAmountMatchedBack = 0;
            lastAmountMatchedLay = 0;
            step = 0;
            totalBackProfit = 0;
            totalLayProfit = 0;
            backTopOdd = 0;
            processingBets = new Dictionary<string, double>();
            removeStopLossIds = new List<string>();
            removeTickOffsetIds = new List<string>();
            backs = new Dictionary<double, Ladder>();
            lays = new Dictionary<double, Ladder>();

            // Registers five collections with WPF binding synchronisation, each paired with its
            // lock object, so the binding engine takes that lock when reading them and code can
            // change them off the UI thread under the same lock. BeginInvoke queues the work and
            // returns at once, so it runs after the constructor has finished. Application.Current
            // must exist when the constructor runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(unmatchedBets, _lockUnmatchedBets);
                BindingOperations.EnableCollectionSynchronization(bets, _lockBets);
                BindingOperations.EnableCollectionSynchronization(automatizations, _lockAutomatizations);
                BindingOperations.EnableCollectionSynchronization(betRelationships, _lockBetRelationships);
                BindingOperations.EnableCollectionSynchronization(stopLossBets, _lockStopLossBets);
            }));

        }
        /// <summary>
        /// Forwards only Matched changes from a rung as a MaxMatched notification, because
        /// MaxMatched is derived from all rungs and has no setter of its own.
        /// </summary>
        private void LadderInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Matched"))
            {
                OnPropertyChanged("MaxMatched");
            }
        }
        /// <summary>
        /// These lock objects are static, so one object per collection kind is shared by every
        /// Selection instance. Code that locks _lockBets for one runner waits on code holding it
        /// for any other runner.
        /// </summary>
        private static object _lockUnmatchedBets = new object();

        private static object _lockBets = new object();

        private static object _lockAutomatizations = new object();

        private static object _lockBetRelationships = new object();

        private static object _lockStopLossBets = new object();
        #region PROPERTIES

        private long id;
        /// <summary>
        /// Set only by the full constructor; there is no setter.
        /// </summary>
        public long Id { get { return id; } }

        private string name;
        public string Name { get { return name; } set { name = value; } }

        public string NameText { get { return name.ToUpper(); } }

        /// <summary>
        /// Prefixes the cloth number when it is positive: number 7 and name "Runner" give "7.
        /// RUNNER", and number 0 gives the upper-cased name alone.
        /// </summary>
        public string NameNumberText { get { return string.Format("{0}{1}", number > 0 ? string.Format("{0}. ", number) : string.Empty, name.ToUpper()); } }

        /// <summary>
        /// Joins id and handicap with an underscore: 123 and "0.5" give "123_0.5", so one runner id
        /// listed at several handicaps yields distinct keys.
        /// </summary>
        public string Key { get { return string.Format("{0}_{1}", id, handicap); } }

        private RunnerStatus status;
        /// <summary>
        /// Raises Status, StatusText and StatusInt together, and only on a real change, since both
        /// derived values read status.
        /// </summary>
        public RunnerStatus Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged("Status");
                    OnPropertyChanged("StatusText");
                    OnPropertyChanged("StatusInt");
                }
            }
        }

        public string StatusText { get { return status.ToString(); } }

        /// <summary>
        /// Gives bindings and triggers a fixed number per runner status, from 0 for active to 5 for
        /// loser. Any other enum value gives -1.
        /// </summary>
        public int StatusInt
        {
            get
            {
                switch (status)
                {
                    case RunnerStatus.ACTIVE: return 0;
                    case RunnerStatus.PLACED: return 1;
                    case RunnerStatus.REMOVED_VACANT: return 2;
                    case RunnerStatus.REMOVED: return 3;
                    case RunnerStatus.WINNER: return 4;
                    case RunnerStatus.LOSER: return 5;
                    default: return -1;
                }
            }
        }

        private double? lastPriceMatched;
        /// <summary>
        /// Assigns only on change but raises LastPriceMatchedText and LTPText on every set, and
        /// never raises LastPriceMatched itself. Refresh reads the old value to compute the trade
        /// direction before it writes the new one.
        /// </summary>
        public double? LastPriceMatched { get { return lastPriceMatched; } set { if (lastPriceMatched != value) { lastPriceMatched = value; } OnPropertyChanged("LastPriceMatchedText"); OnPropertyChanged("LTPText"); } }

        /// <summary>
        /// Empty when there is no last traded price. The comparison with default is the same null
        /// test, since default of double? is null.
        /// </summary>
        public string LastPriceMatchedText { get { return lastPriceMatched != null && lastPriceMatched != default ? Tool.OddText(lastPriceMatched) : string.Empty; } }

        public string LTPText
        {
            get
            {
                // An up arrow goes before the price when weight of money is at least 0.5, and a
                // down arrow goes after it otherwise. For example, wom 0.62 and price 3.4 give "↑
                // " followed by the OddText of 3.4.
                return lastPriceMatched != null && lastPriceMatched != default ? wom >= .5 ? string.Format("{0} {1}", "↑", LastPriceMatchedText) : string.Format("{0} {1}", LastPriceMatchedText, "↓") : string.Empty;
            }
        }

        private double totalAmountMatched;
        public double TotalAmountMatched { get { return totalAmountMatched; } set { if (totalAmountMatched != value) { totalAmountMatched = value; OnPropertyChanged("TotalAmountMatched"); OnPropertyChanged("TotalAmountMatchedText"); } } }

        /// <summary>
        /// Below 1000 the amount is shown with group separators and no decimals. From 1000 up, the
        /// last four characters of that text (one separator and three digits under a culture with a
        /// one-character separator) are cut and " K" is added, so 12345 gives "12,345" and then "12
        /// K".
        /// </summary>
        public string TotalAmountMatchedText { get { return totalAmountMatched < 1000 ? totalAmountMatched.ToString("N0") : (totalAmountMatched.ToString("N0").Substring(0, totalAmountMatched.ToString("N0").Length - 4)) + " K"; } }

        private double lastAmountMatchedBack;
        public double LastAmoutMatchedBack { get { return lastAmountMatchedBack; } set { lastAmountMatchedBack = value; } }

        private double lastAmountMatchedLay;
        public double LastAmoutMatchedLay { get { return lastAmountMatchedLay; } set { lastAmountMatchedLay = value; } }

        private double? backOdd;
        /// <summary>
        /// A 0 is stored as null, so a side with no price shows as empty. The change test compares
        /// the incoming value before this mapping, so setting 0 while already null still raises
        /// both events.
        /// </summary>
        public double? BackOdd { get { return backOdd; } set { if (backOdd != value) { backOdd = value == 0 ? default(double?) : value; OnPropertyChanged("BackOdd"); OnPropertyChanged("BackOddText"); } } }

        /// <summary>
        /// Exchange odds go through Tool.OddText. Line values print the raw number with any comma
        /// turned into a dot, so cultures with a comma decimal separator still show 2.5.
        /// </summary>
        public string BackOddText { get { return lineRangeInfo==null? Tool.OddText(backOdd): backOdd.ToString().Replace(",","."); } }

        private double? backOdd2;
        public double? BackOdd2 { get { return backOdd2; } set { if (backOdd2 != value) { backOdd2 = value == 0 ? default(double?) : value; OnPropertyChanged("BackOdd2"); OnPropertyChanged("BackOddText2"); } } }

        public string BackOddText2 { get { return lineRangeInfo == null ? Tool.OddText(backOdd2) : backOdd2.ToString().Replace(",", "."); } }

        private double? backOdd3;
        public double? BackOdd3 { get { return backOdd3; } set { if (backOdd3 != value) { backOdd3 = value == 0 ? default(double?) : value; OnPropertyChanged("BackOdd3"); OnPropertyChanged("BackOddText3"); } } }

        public string BackOddText3 { get { return lineRangeInfo == null ? Tool.OddText(backOdd3) : backOdd3.ToString().Replace(",", "."); } }

        private double backValue;
        public double BackValue { get { return backValue; } set { if (backValue != value) { backValue = value; OnPropertyChanged("BackValue"); OnPropertyChanged("BackValueText"); } } }
        /// <summary>
        /// The stake text is empty whenever that level has no price, so stake and price cells blank
        /// together.
        /// </summary>
        public string BackValueText { get { return backOdd != null ? backValue.ToString("N0") : string.Empty; } }

        private double backValue2;
        public double BackValue2 { get { return backValue2; } set { if (backValue2 != value) { backValue2 = value; OnPropertyChanged("BackValue2"); OnPropertyChanged("BackValueText2"); } } }

        public string BackValueText2 { get { return backOdd2 != null ? backValue2.ToString("N0") : string.Empty; } }

        private double backValue3;
        public double BackValue3 { get { return backValue3; } set { if (backValue3 != value) { backValue3 = value; OnPropertyChanged("BackValue3"); OnPropertyChanged("BackValueText3"); } } }

        public string BackValueText3 { get { return backOdd3 != null ? backValue3.ToString("N0") : string.Empty; } }

        private double? layOdd;
        /// <summary>
        /// Also raises Prediction, which is derived from the best lay price.
        /// </summary>
        public double? LayOdd { get { return layOdd; } set { if (layOdd != value) { layOdd = value == 0 ? default(double?) : value; OnPropertyChanged("LayOdd"); OnPropertyChanged("LayOddText"); OnPropertyChanged("Prediction"); } } }

        public string LayOddText { get { return lineRangeInfo == null ? Tool.OddText(layOdd) : layOdd.ToString().Replace(",", "."); } }

        private double? layOdd2;
        public double? LayOdd2 { get { return layOdd2; } set { if (layOdd2 != value) { layOdd2 = value == 0 ? default(double?) : value; OnPropertyChanged("LayOdd2"); OnPropertyChanged("LayOddText2"); } } }

        public string LayOddText2 { get { return lineRangeInfo == null ? Tool.OddText(layOdd2) : layOdd2.ToString().Replace(",", "."); } }

        private double? layOdd3;
        public double? LayOdd3 { get { return layOdd3; } set { if (layOdd3 != value) { layOdd3 = value == 0 ? default(double?) : value; OnPropertyChanged("LayOdd3"); OnPropertyChanged("LayOddText3"); } } }

        public string LayOddText3 { get { return lineRangeInfo == null ? Tool.OddText(layOdd3) : layOdd3.ToString().Replace(",", "."); } }

        private double layValue;
        public double LayValue { get { return layValue; } set { if (layValue != value) { layValue = value; OnPropertyChanged("LayValue"); OnPropertyChanged("LayValueText"); } } }

        public string LayValueText { get { return LayOdd != null ? layValue.ToString("N0") : string.Empty; } }

        private double layValue2;
        public double LayValue2 { get { return layValue2; } set { if (layValue2 != value) { layValue2 = value; OnPropertyChanged("LayValue2"); OnPropertyChanged("LayValueText2"); } } }

        public string LayValueText2 { get { return layOdd2 != null ? layValue2.ToString("N0") : string.Empty; } }

        private double layValue3;
        public double LayValue3 { get { return layValue3; } set { if (layValue3 != value) { layValue3 = value; OnPropertyChanged("LayValue3"); OnPropertyChanged("LayValueText3"); } } }

        public string LayValueText3 { get { return layOdd3 != null ? layValue3.ToString("N0") : string.Empty; } }

        private Dictionary<double, LadderInfo> ladderData;
        public Dictionary<double, LadderInfo> LadderData { get { return ladderData; } set { ladderData = value; } }

        /// <summary>
        /// Compares the hedge value on the first and last rungs the dictionary enumerates and
        /// reports true when they differ by more than 0.03. An empty ladder makes First throw.
        /// </summary>
        public bool HasProfit { get { return Math.Abs(ladderData.Values.First().Hedge - ladderData.Values.Last().Hedge) > 0.03; } }

        private double sessionProfit;
        /// <summary>
        /// No notification is raised here; SetBetMatches writes the field directly.
        /// </summary>
        public double SessionProfit { get { return sessionProfit; } set { sessionProfit = value; } }

        private double profit;
        public double Profit { get { return profit; } set { if (profit != value) { profit = value; OnPropertyChanged("ProfitText"); OnPropertyChanged("Profit"); OnPropertyChanged("ProfitColor"); } } }

        /// <summary>
        /// Commission is applied only to a positive profit, by multiplying by bfCommission. In
        /// percentage mode the result is divided by percentagePLStake and scaled by 100. Profit 10,
        /// bfCommission 0.95 and stake 50 give 10 × 0.95 / 50 × 100 = 19.00, while a loss is shown
        /// without commission. LevelText, WhatIfProfitText, WhatIfProfitLoseText and
        /// ProfitIfLoseText use the same formula.
        /// </summary>
        public string ProfitText { get { return ((options != null && options.HasBetfairCommission && profit > 0 ? profit * bfCommission : profit) / (percentagePL ? percentagePLStake : 1) * (percentagePL ? 100 : 1)).ToString("N2"); } }

        /// <summary>
        /// The value is rounded to two places before the sign test, so 0.004 counts as zero and
        /// gets the neutral colour.
        /// </summary>
        public string ProfitColor { get { return Math.Round(profit, 2) > 0 ? "#5AB964" : Math.Round(profit, 2) < 0 ? "#ED1B2E" : "#463F3D"; } }

        private double wom;
        /// <summary>
        /// Refreshes the text and the colour. LTPText also reads wom, but it is re-notified by
        /// LastPriceMatched, not here.
        /// </summary>
        public double Wom { get { return wom; } set { if (wom != value) { wom = value; OnPropertyChanged("Wom"); OnPropertyChanged("WomText"); OnPropertyChanged("WomColor"); } } }

        /// <summary>
        /// Traz o valor em porcentagem do Wom
        /// </summary>
        public string WomText { get { return wom >= .5 ? string.Format("{0} {1}", "↑", wom.ToString("P0")) : string.Format("{0} {1}", wom.ToString("P0"), "↓"); } }

        /// <summary>
        /// "Green" if WOM is greather or equal 50%;
        /// else "Red"
        /// </summary>
        public string WomColor { get { return wom >= .5 ? "#5AB964" : "#ED1B2E"; } }

        private double avgOdd;
        /// <summary>
        /// Retrieve the AVG between the current minOdd and maxOdd
        /// </summary>
        public double AvgOdd { get { return avgOdd; } }

        private double level;
        public double Level { get { return level; } set { if (level != value) { level = value; OnPropertyChanged("LevelText"); OnPropertyChanged("Level"); OnPropertyChanged("LevelColor"); } } }

        public string LevelText { get { return ((options != null && options.HasBetfairCommission && level > 0 ? level * bfCommission : level) / (percentagePL ? percentagePLStake : 1) * (percentagePL ? 100 : 1)).ToString("N2"); } }

        /// <summary>
        /// Same sign rule as ProfitColor, but a zero level uses a lighter neutral colour.
        /// </summary>
        public string LevelColor { get { return Math.Round(level, 2) > 0 ? "#5AB964" : Math.Round(level, 2) < 0 ? "#ED1B2E" : "#A5A2A4"; } }

        private double totalBack;
        /// <summary>
        /// Refresh writes the unweighted sum of the three back stakes it reads for weight of money;
        /// TotalLay is the lay counterpart.
        /// </summary>
        public double TotalBack { get { return totalBack; } set { if (totalBack != value) { totalBack = value; OnPropertyChanged("TotalBack"); OnPropertyChanged("TotalBackText"); } } }

        public string TotalBackText { get { return totalBack.ToString("N0"); } }

        private double totalLay;
        public double TotalLay { get { return totalLay; } set { if (totalLay != value) { totalLay = value; OnPropertyChanged("TotalLay"); OnPropertyChanged("TotalLayText"); } } }

        public string TotalLayText { get { return totalLay.ToString("N0"); } }

        private bool showWhatIf;
        public bool ShowWhatIf { get { return showWhatIf; } set { if (showWhatIf != value) { showWhatIf = value; OnPropertyChanged("ShowWhatIf"); } } }

        private double whatIfProfit;
        public double WhatIfProfit { get { return whatIfProfit; } set { if (whatIfProfit != value) { whatIfProfit = value; OnPropertyChanged("WhatIfProfit"); OnPropertyChanged("WhatIfProfitText"); OnPropertyChanged("WhatIfColor"); } } }

        public string WhatIfProfitText { get { return ((options != null && options.HasBetfairCommission && whatIfProfit > 0 ? whatIfProfit * bfCommission : whatIfProfit) / (percentagePL ? percentagePLStake : 1) * (percentagePL ? 100 : 1)).ToString("N2"); } }

        public string WhatIfColor { get { return Math.Round(whatIfProfit, 2) > 0 ? "#5AB964" : Math.Round(whatIfProfit, 2) < 0 ? "#ED1B2E" : "#463F3D"; } }
        private double whatIfProfitLose;
        public double WhatIfProfitLose { get { return whatIfProfitLose; } set { if (whatIfProfitLose != value) { whatIfProfitLose = value; OnPropertyChanged("WhatIfProfitLose"); OnPropertyChanged("WhatIfProfitLoseText"); OnPropertyChanged("WhatIfLoseColor"); } } }

        public string WhatIfProfitLoseText { get { return ((options != null && options.HasBetfairCommission && whatIfProfitLose > 0 ? whatIfProfitLose * bfCommission : whatIfProfitLose) / (percentagePL ? percentagePLStake : 1) * (percentagePL ? 100 : 1)).ToString("N2"); } }

        public string WhatIfLoseColor { get { return Math.Round(whatIfProfitLose, 2) > 0 ? "#5AB964" : Math.Round(whatIfProfitLose, 2) < 0 ? "#ED1B2E" : "#463F3D"; } }

        private double profitIfLose;
        public double ProfitIfLose { get { return profitIfLose; } set { if (profitIfLose != value) { profitIfLose = value; OnPropertyChanged("ProfitIfLose"); OnPropertyChanged("ProfitIfLoseText"); OnPropertyChanged("ProfitIfLoseColor"); } } }

        public string ProfitIfLoseText { get { return ((options != null && options.HasBetfairCommission && profitIfLose > 0 ? profitIfLose * bfCommission : profitIfLose) / (percentagePL ? percentagePLStake : 1) * (percentagePL ? 100 : 1)).ToString("N2"); } }

        public string ProfitIfLoseColor { get { return Math.Round(profitIfLose, 2) > 0 ? "#5AB964" : Math.Round(profitIfLose, 2) < 0 ? "#ED1B2E" : "#463F3D"; } }

        private string handicap;
        /// <summary>
        /// Changing Handicap later does not touch handicapText or a name already suffixed for goal
        /// lines.
        /// </summary>
        public string Handicap { get { return handicap; } set { handicap = value; } }

        private string handicapText;
        public string HandicapText { get { return handicapText; } }

        private int sort;
        public int Sort { get { return sort; } set { sort = value; } }

        private double totalBets;
        public double TotalBets { get { return totalBets; } set { totalBets = value; } }

        private List<BetAuto> automatizations;
        public List<BetAuto> Automatizations { get { return automatizations; } }

        private ProfitTypeEnum profitType;
        public ProfitTypeEnum ProfitType { get { return profitType; } set { profitType = value; } }

        private double netStake;
        /// <summary>
        /// SetBetMatches sets this to back stake minus lay stake, so it is positive when more has
        /// been backed than laid. NetStakeText shows the absolute value, and NetStakeSide carries
        /// the sign as -1, 0 or 1.
        /// </summary>
        public double NetStake { get { return netStake; } set { if (netStake != value) { netStake = value; OnPropertyChanged("NetStakeText"); OnPropertyChanged("NetStakeSide"); } } }

        public string NetStakeText { get { return string.Format("NET : {0:N2}", Math.Abs(netStake)); } }

        public int NetStakeSide { get { return netStake < 0 ? -1 : netStake > 0 ? 1 : 0; } }

        private bool netStakeSelected;
        public bool NetStakeSelected { get { return netStakeSelected; } set { if (netStakeSelected != value) { netStakeSelected = value; OnPropertyChanged("NetStakeSelected"); } } }

        private List<Bet> stopLossBets;
        public List<Bet> StopLossBets { get { return stopLossBets; } }

        private bool hasLadderActive;
        public bool HasLadderActive { get { return hasLadderActive; } set { if (hasLadderActive != value) { hasLadderActive = value; OnPropertyChanged("HasLadderActive"); } } }

        private bool hasHedge;
        public bool HasHedge { get { return hasHedge; } set { if (hasHedge != value) { hasHedge = value; OnPropertyChanged("HasHedge"); OnPropertyChanged("HasHedgeVisibility"); } } }

        /// <summary>
        /// Largest matched volume over all rungs, or 0 when the ladder is null or empty;
        /// LadderInfoChanged keeps bindings to it current.
        /// </summary>
        public double MaxMatched { get { return ladderData == null || ladderData.Count <= 0 ? 0 : ladderData.Values.Max(l => l.Matched); } }

        private List<BetRelationship> betRelationships;
        public List<BetRelationship> BetRelationships { get { return betRelationships; } }

        private BitmapImage betfairChartImage;
        /// <summary>
        /// Raises the notification on every set, including a set to the same image.
        /// </summary>
        public BitmapImage BetfairChartImage { get { return betfairChartImage; } set { betfairChartImage = value; OnPropertyChanged("BetfairChartImage"); } }

        /// <summary>
        /// The line range chosen at construction also decides the ladder shape and the odds text
        /// format.
        /// </summary>
        public bool IsLine { get { return lineRangeInfo != null; } }

        private double betfairPL;
        public double BetfairPL { get { return betfairPL; } set { betfairPL = value; } }

        /// <summary>
        /// True when local profit and the stored exchange P/L match after formatting to whole units
        /// in the current culture, so 12.4 and 11.6 both give "12" and count as equal.
        /// </summary>
        public bool AllowCashOut { get { return profit.ToString("N0").Equals(betfairPL.ToString("N0")); } }

        private ObservableCollection<Bet> unmatchedBets;
        public ObservableCollection<Bet> UnmatchedBets { get { return unmatchedBets; } }

        private ObservableCollection<Bet> bets;
        public ObservableCollection<Bet> Bets { get { return bets; } }

        private Dictionary<string, string> metadata;
        /// <summary>
        /// Repeats the constructor's metadata parsing. The cloth number is re-read only while
        /// number is 0, so a number already found is kept and the name is not stripped twice.
        /// Jockey name, forecast, image address and stall draw are reset and re-read on every set.
        /// No notifications are raised, so bindings to those read-only properties keep their old
        /// values until something else re-notifies them.
        /// </summary>
        public Dictionary<string, string> Metadata
        {
            get { return metadata; }
            set
            {
                metadata = value;
                if (number == 0)
                {
                    number = 0;
                    try
                    {
                        if (metadata != null && metadata.ContainsKey("CLOTH_NUMBER"))
                        {
                            number = Convert.ToInt32(metadata["CLOTH_NUMBER"]);
                        }
                        else
                        {
                            var itemNumber = 0;
                            if (!string.IsNullOrEmpty(name) && name.Contains(".") && int.TryParse(name.Substring(0, name.IndexOf(".")), out itemNumber) && itemNumber > 0)
                            {
                                name = name.Substring(name.IndexOf(".") + 1).Trim();
                                number = itemNumber;
                            }
                        }
                    }
                    catch { }
                }

                jockeyName = string.Empty;
                forecastOdd = string.Empty;
                imageUrl = string.Empty;
                stallDraw = 0;
                if (metadata != null)
                {
                    jockeyName = metadata.ContainsKey("JOCKEY_NAME") ? metadata["JOCKEY_NAME"] : string.Empty;
                    // Same forecast conversion as the constructor; a non-numeric value propagates
                    // out of the setter.
                    if (metadata.ContainsKey("FORECASTPRICE_DENOMINATOR") && metadata.ContainsKey("FORECASTPRICE_NUMERATOR"))
                    {
                        var denominator = Convert.ToInt32(metadata["FORECASTPRICE_DENOMINATOR"], CultureInfo.InvariantCulture);
                        var numerator = Convert.ToDouble(metadata["FORECASTPRICE_NUMERATOR"], CultureInfo.InvariantCulture);
                        fOdd = denominator > 0 ? (numerator / denominator) + 1 : 0;
                        forecastOdd = Tool.OddText(fOdd);
                    }
                    imageUrl = metadata.ContainsKey("COLOURS_FILENAME") ? string.Format(@"http://content-cache.betfair.com/feeds_images/Horses/SilkColours/{0}", metadata["COLOURS_FILENAME"]) : string.Empty;

                    try { stallDraw = metadata.ContainsKey("STALL_DRAW") ? Convert.ToInt32(metadata["STALL_DRAW"]) : 0; } catch { }
                }
            }
        }

        private string jockeyName;
        public string JockeyName { get { return jockeyName; } }

        private int number;
        public int Number { get { return number; } }

        public string NumberText { get { return number > 0 ? number.ToString() : string.Empty; } }

        /// <summary>
        /// Needs both a cloth number and a silk image address, so a runner with a number but no
        /// COLOURS_FILENAME gives false.
        /// </summary>
        public bool HasNumber { get { return number > 0 && !string.IsNullOrEmpty(imageUrl); } }

        private string imageUrl;
        public string ImageUrl { get { return imageUrl; } }

        /// <summary>
        /// Reports whether an image has been assigned to JockeyImage, not whether ImageUrl is set.
        /// </summary>
        public bool HasImageUrl { get { return jockeyImage != null; } }

        private string forecastOdd;
        public string ForecastOdd { get { return forecastOdd; } }

        private double fOdd;
        public double FOdd { get { return fOdd; } }

        private BitmapImage jockeyImage;
        public BitmapImage JockeyImage { get { return jockeyImage; } set { jockeyImage = value; OnPropertyChanged("JockeyImage"); } }

        private int stallDraw;
        public int StallDraw { get { return stallDraw; } }

        /// <summary>
        /// Stall 4 gives "(4)", and 0 gives an empty string.
        /// </summary>
        public string StallDrawText { get { return stallDraw > 0 ? string.Format("({0})", stallDraw) : string.Empty; } }

        /// <summary>
        /// Sort keys taken from the mid price. A mid of 3.2 returns 3.2 from both, while a runner
        /// without both best prices (avgOdd 0) gets 1000 here and 1 in LayOrder.
        /// </summary>
        public double BackOrder { get { return avgOdd > 1 ? avgOdd : 1000; } }

        public double LayOrder { get { return avgOdd > 1 ? avgOdd : 1; } }

        /// <summary>
        /// Indica para rowStakes qual cor a linha deve ter para demontrar a selecao
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// IsSelected and IsOddSelected exclude each other. A change to either clears the other
        /// field and raises both notifications. With IsOddSelected true, setting IsSelected true
        /// leaves only IsSelected true, and setting either one to false leaves both false.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    isOddSelected = false;
                    OnPropertyChanged("IsOddSelected");
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private double oddField;
        public double OddField { get { return oddField; } set { if (oddField != value) { oddField = value; OnPropertyChanged("OddField"); OnPropertyChanged("OddFieldText"); } } }

        public string OddFieldText { get { return Tool.OddText(oddField); } }

        private bool isOddSelected;
        public bool IsOddSelected
        {
            get { return isOddSelected; }
            set
            {
                if (isOddSelected != value)
                {
                    isOddSelected = value;
                    isSelected = false;
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("IsOddSelected");
                }
            }
        }

        private double selectedOdd;
        public double SelectedOdd { get { return selectedOdd; } set { if (selectedOdd != value) { selectedOdd = value; OnPropertyChanged("SelectedOdd"); OnPropertyChanged("SelectedOddText"); } } }

        public string SelectedOddText { get { return Tool.OddText(selectedOdd); } }

        private Side selectedSide;
        public Side SelectedSide { get { return selectedSide; } set { if (selectedSide != value) { selectedSide = value; OnPropertyChanged("SelectedSide"); } } }

        private double multiBetStake;
        public double MultiBetStake { get { return multiBetStake; } set { if (multiBetStake != value) { multiBetStake = value; OnPropertyChanged("MultiBetStake"); OnPropertyChanged("MultiBetStakeString"); } } }

        /// <summary>
        /// Se não for maior ou igual a "0" mostra na tela "N/A"
        /// </summary>
        public string MultiBetStakeString { get { return multiBetStake >= 0 ? multiBetStake.ToString("N2") : "N/A"; } }

        private double multiBetOdd;
        public double MultiBetOdd { get { return multiBetOdd; } set { if (multiBetOdd != value) { multiBetOdd = value; OnPropertyChanged("MultiBetOdd"); } } }

        private double multiBetMatched;
        public double MultiBetMatched
        {
            get { return multiBetMatched; }
            set
            {
                if (multiBetMatched != value)
                {
                    multiBetMatched = value;
                    OnPropertyChanged("MultiBetMatched");
                    OnPropertyChanged("MultiBetMatchedText");
                }
            }
        }
        /// <summary>
        /// Shown only for fractions strictly between 0 and 1, as a percentage: 0.25 gives 25.00
        /// with a culture-dependent percent sign, while 0, 1 or more give an empty string.
        /// </summary>
        public string MultiBetMatchedText { get { return multiBetMatched > 0 && multiBetMatched < 1 ? multiBetMatched.ToString("P") : string.Empty; } }

        private string multiBetMatchedColor;
        /// <summary>
        /// Also raises MultiBetMatchedColorInt, the numeric form bindings read.
        /// </summary>
        public string MultiBetMatchedColor
        {
            get { return multiBetMatchedColor; }
            set
            {
                if (multiBetMatchedColor != value)
                {
                    multiBetMatchedColor = value;
                    OnPropertyChanged("MultiBetMatchedColor");
                    OnPropertyChanged("MultiBetMatchedColorInt");
                }
            }
        }

        /// <summary>
        /// Turns the colour name into a code: "Yellow" 1, "Green" 2, "Red" 3. The empty starting
        /// value or any other name, including a different letter case, gives 0.
        /// </summary>
        public int MultiBetMatchedColorInt
        {
            get
            {
                switch (multiBetMatchedColor)
                {
                    case "Yellow":
                        return 1;
                    case "Green":
                        return 2;
                    case "Red":
                        return 3;
                    default:
                        return 0;
                }
            }
        }

        private List<Pip> pips;
        public List<Pip> Pips { get { return pips; } }

        private bool isFavorite;
        public bool IsFavorite { get { return isFavorite; } set { if (isFavorite != value) { isFavorite = value; OnPropertyChanged("IsFavorite"); } } }

        private double favoriteOdd;
        public double FavoriteOdd { get { return favoriteOdd; } set { if (favoriteOdd != value) { favoriteOdd = value; OnPropertyChanged("FavoriteOdd"); } } }

        private bool isLevel;
        public bool IsLevel { get { return isLevel; } set { if (isLevel != value) { isLevel = value; OnPropertyChanged("IsLevel"); } } }

        private bool isPersistBack;
        public bool IsPersistBack { get { return isPersistBack; } set { if (isPersistBack != value) { isPersistBack = value; OnPropertyChanged("IsPersistBack"); } } }

        private bool isPersistLay;
        public bool IsPersistLay { get { return isPersistLay; } set { if (isPersistLay != value) { isPersistLay = value; OnPropertyChanged("IsPersistLay"); } } }

        private bool isPersistAll;
        public bool IsPersistAll { get { return isPersistAll; } set { if (isPersistAll != value) { isPersistAll = value; OnPropertyChanged("IsPersistAll"); } } }

        private int horseRefIndex;
        /// <summary>
        /// On a change this also assigns HorseMinIndex through its property, so both notifications
        /// fire and the minimum restarts from the new reference value. HorseMinIndex starts at 1000
        /// in the constructor.
        /// </summary>
        public int HorseRefIndex
        {
            get { return horseRefIndex; }
            set
            {
                if (horseRefIndex != value)
                {
                    horseRefIndex = value;
                    HorseMinIndex = value;
                    OnPropertyChanged("HorseRefIndex");
                }
            }
        }
        private int horseMinIndex;
        public int HorseMinIndex { get { return horseMinIndex; } set { if (horseMinIndex != value) { horseMinIndex = value; OnPropertyChanged("HorseMinIndex"); } } }

        /// <summary>
        /// These getters read metadata on each call and return empty when metadata or the key is
        /// missing. Several wrap the value in parentheses or add a suffix such as " DAYS" or
        /// "-y-o".
        /// </summary>
        public string HorseForm { get { return metadata == null || !metadata.ContainsKey("FORM") ? string.Empty : metadata["FORM"]; } }

        public string HorseTrainer { get { return metadata == null || !metadata.ContainsKey("TRAINER_NAME") ? string.Empty : metadata["TRAINER_NAME"]; } }

        public string HorseBred { get { return metadata == null || !metadata.ContainsKey("BRED") ? string.Empty : string.Format("({0})", metadata["BRED"]); } }

        public string HorseDaysSinceLastRun { get { return metadata == null || !metadata.ContainsKey("DAYS_SINCE_LAST_RUN") ? string.Empty : string.Format("{0} DAYS", metadata["DAYS_SINCE_LAST_RUN"]); } }

        public string HorseAge { get { return metadata == null || !metadata.ContainsKey("AGE") ? string.Empty : metadata["AGE"]; } }

        public string HorseAgeText { get { return metadata == null || !metadata.ContainsKey("AGE") ? string.Empty : string.Format("{0}-y-o", metadata["AGE"]); } }

        public string HorseSexType { get { return metadata == null || !metadata.ContainsKey("SEX_TYPE") ? string.Empty : metadata["SEX_TYPE"]; } }

        public string HorseColorType { get { return metadata == null || !metadata.ContainsKey("COLOUR_TYPE") ? string.Empty : metadata["COLOUR_TYPE"]; } }

        public string HorseSireName { get { return metadata == null || !metadata.ContainsKey("SIRE_NAME") ? string.Empty : metadata["SIRE_NAME"]; } }

        public string HorseSireBred { get { return metadata == null || !metadata.ContainsKey("SIRE_BRED") ? string.Empty : string.Format("({0})", metadata["SIRE_BRED"]); } }

        public string HorseDamName { get { return metadata == null || !metadata.ContainsKey("DAM_NAME") ? string.Empty : metadata["DAM_NAME"]; } }

        public string HorseDamBred { get { return metadata == null || !metadata.ContainsKey("DAM_BRED") ? string.Empty : string.Format("({0})", metadata["DAM_BRED"]); } }

        /// <summary>
        /// Tests only DAMSIRE_NAME but also indexes DAMSIRE_BRED, so it expects both keys together;
        /// without the second, indexing throws KeyNotFoundException. With both, names X and Y give
        /// "(X (Y))".
        /// </summary>
        public string HorseDamSire { get { return metadata == null || !metadata.ContainsKey("DAMSIRE_NAME") ? string.Empty : string.Format("({0} ({1}))", metadata["DAMSIRE_NAME"], metadata["DAMSIRE_BRED"]); } }

        public string HorseWeight { get { return metadata == null || !metadata.ContainsKey("WEIGHT_VALUE") ? string.Empty : metadata["WEIGHT_VALUE"]; } }

        public string HorseOfficialRating { get { return metadata == null || !metadata.ContainsKey("OFFICIAL_RATING") ? string.Empty : metadata["OFFICIAL_RATING"]; } }

        /// <summary>
        /// Implied probability of the best lay price: lay 4.0 gives 0.25, and no lay price gives 0.
        /// </summary>
        public double Prediction { get { return layOdd != null ? 1 / (double)layOdd : 0; } }

        /// <summary>
        /// Stake selecionado na hora de montar um betsheet
        /// </summary>
        private double stake;

        /// <summary>
        /// Stake selecionado na hora de montar um betsheet
        /// </summary>
        public double Stake { get { return stake; } set { stake = value; } }

        /// <summary>
        /// True when either bet collection has entries; needs the full constructor, which creates
        /// both.
        /// </summary>
        public bool HasBets { get { return unmatchedBets.Count > 0 || bets.Count > 0; } }

        private int order;
        public int Order { get { return order; } }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the element keeps its layout space when there is
        /// no hedge.
        /// </summary>
        public Visibility HasHedgeVisibility { get { return HasHedge ? Visibility.Visible : Visibility.Hidden; } }

        private int step;
        public int Step { get { return this.step; } set { this.step = value; } }

        private double backTopOdd;
        public double BackTopOdd { get { return this.backTopOdd; } set { this.backTopOdd = value; } }

        private double backBottomOdd;
        public double BackBottomOdd { get { return backBottomOdd; } set { backBottomOdd = value; } }

        private double layTopOdd;
        public double LayTopOdd { get { return this.layTopOdd; } set { this.layTopOdd = value; } }

        private double layBottomOdd;
        public double LayBottomOdd { get { return this.layBottomOdd; } set { this.layBottomOdd = value; } }

        private double totalBackProfit;
        public double TotalBackProfit { get { return totalBackProfit; } set { totalBackProfit = value; } }

        private double totalLayProfit;
        public double TotalLayProfit { get { return totalLayProfit; } set { totalLayProfit = value; } }

        private bool isHedge;
        /// <summary>
        /// Set only in SetBetMatches; unlike HasHedge it ignores the showHedge override.
        /// </summary>
        public bool IsHedge { get { return this.isHedge; } }

        private double hedgeOdd;
        private double hedgeStake;

        private double betsStakeBack;
        /// <summary>
        /// Raises PotencialProfit and HasAvgDataBack along with itself, because both are derived
        /// from the back stake.
        /// </summary>
        public double BetsStakeBack
        {
            get { return betsStakeBack; }
            set
            {
                if (betsStakeBack != value)
                {
                    betsStakeBack = value;
                    OnPropertyChanged("BetsStakeBack");
                    OnPropertyChanged("PotencialProfit");
                    OnPropertyChanged("HasAvgDataBack");
                }
            }
        }

        private double betsStakeLay;
        public double BetsStakeLay
        {
            get { return betsStakeLay; }
            set
            {
                if (betsStakeLay != value)
                {
                    betsStakeLay = value;
                    OnPropertyChanged("BetsStakeLay");
                    OnPropertyChanged("Responsability");
                    OnPropertyChanged("HasAvgDataLay");
                }
            }
        }
        private double betsOddBack;
        public double BetsOddBack
        {
            get { return betsOddBack; }
            set
            {
                if (betsOddBack != value)
                {
                    betsOddBack = value;
                    OnPropertyChanged("BetsOddBack");
                    OnPropertyChanged("PotencialProfit");
                }
            }
        }
        private double betsOddLay;
        public double BetsOddLay { get { return betsOddLay; } set { if (betsOddLay != value) { betsOddLay = value; OnPropertyChanged("BetsOddLay"); OnPropertyChanged("Responsability"); } } }

        /// <summary>
        /// Takes the average back odd and stake and the average lay odd and stake, and does nothing
        /// unless one of them differs from the stored values or forceUpdate is true. It writes them
        /// through the setters so dependent notifications fire. sessionProfit becomes back payout
        /// minus lay payout, and NetStake becomes back stake minus lay stake: bOdd 2.0, bStake 10,
        /// lOdd 1.8 and lStake 10 give 20 − 18 = 2 and a net of 0.
        /// </summary>
        public void SetBetMatches(double bOdd, double bStake, double lOdd, double lStake, bool showHedge, bool forceUpdate)
        {
            if ((betsOddBack != bOdd || betsStakeBack != bStake || betsOddLay != lOdd || betsStakeLay != lStake) || forceUpdate)
            {
                BetsOddBack = bOdd;
                BetsStakeBack = bStake;
                BetsOddLay = lOdd;
                BetsStakeLay = lStake;
                sessionProfit = bOdd * bStake - lOdd * lStake;
                NetStake = bStake - lStake;
                // Each rung's hedge is (odd / rung odd) × stake − stake for the back side, minus
                // the same for the lay side. Back 10 at 2.0 with no lay gives (2.0 / 2.5) × 10 −
                // 10 = −2 at rung 2.5 and (2.0 / 1.6) × 10 − 10 = 2.5 at rung 1.6. A side with odd
                // and stake 0 contributes 0.
                foreach (var ladder in ladderData.Values)
                {
                    var profitBack = ((betsOddBack / ladder.Odd) * betsStakeBack) - betsStakeBack;
                    var profitLay = ((betsOddLay / ladder.Odd) * betsStakeLay) - betsStakeLay;
                    ladder.Hedge = profitBack - profitLay;
                }

                var profitPotencial = betsOddBack * betsStakeBack;
                var profitLoss = betsOddLay * betsStakeLay;

                // HasHedge is forced on by showHedge, or set when back and lay payouts differ by
                // more than 0.03; isHedge keeps only the payout test. Equal payouts such as 2.0 ×
                // 10 and 2.5 × 8, both 20, give false.
                HasHedge = showHedge || Math.Abs(profitLoss - profitPotencial) > 0.03;
                isHedge = Math.Abs(profitLoss - profitPotencial) > 0.03;
            }
        }

        /// <summary>
        /// Lay liability is stake × (odd − 1), so 10 at 3.0 gives 20. PotencialProfit below is the
        /// back counterpart: 10 at 2.5 gives 15.
        /// </summary>
        public double Responsability { get { return betsStakeLay * (betsOddLay - 1); } }

        public double PotencialProfit { get { return betsStakeBack * (BetsOddBack - 1); } }

        public bool HasAvgDataBack { get { return betsStakeBack > 0; } }

        public bool HasAvgDataLay { get { return betsStakeLay > 0; } }

        /// <summary>
        /// Auto-Center attribute
        /// </summary>
        private bool hasLadderAutoCenter;
        /// <summary>
        /// No notification is raised, so bindings do not see later changes to this flag.
        /// </summary>
        public bool HasLadderAutoCenter { get { return hasLadderAutoCenter; } set { hasLadderAutoCenter = value; } }

        private double ladderAutoCenterOdd;
        public double LadderAutoCenterOdd { get { return ladderAutoCenterOdd; } set { if (ladderAutoCenterOdd != value) { ladderAutoCenterOdd = value; OnPropertyChanged("LadderAutoCenterOdd"); } } }

        /// <summary>
        /// Indica se o mercado esta aberto
        /// </summary>
        private bool isMarketActive;
        public bool IsMarketActive { get { return isMarketActive; } set { if (isMarketActive != value) { isMarketActive = value; OnPropertyChanged("IsMarketActive"); } } }

        /// <summary>
        /// Indica se é um mercado automatico (AUTO)
        /// </summary>
        private bool isAuto;
        public bool IsAuto { get { return isAuto; } set { isAuto = value; } }

        private List<double> odds;
        public List<double> Odds { get { return odds; } set { odds = value; } }

        private bool manualActivate;
        public bool ManualActivate { get { return manualActivate; } set { manualActivate = value; } }

        /// <summary>
        /// Pushes the flag to every rung on a change but raises no notification of its own.
        /// </summary>
        public bool HasProfitLossPercentage
        {
            get { return hasProfitLossPercentage; }
            set
            {
                if (hasProfitLossPercentage != value)
                {
                    hasProfitLossPercentage = value;
                    foreach (var item in ladderData.Values)
                    {
                        item.HasProfitLossPercentage = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the value to every rung and re-notifies the profit texts so bindings re-read
        /// them.
        /// </summary>
        public double ProfitLossLiability
        {
            get { return profitLossLiability; }
            set
            {
                if (profitLossLiability != value)
                {
                    profitLossLiability = value;
                    foreach (var item in ladderData.Values)
                    {
                        item.ProfitLossLiability = value;
                    }
                    OnPropertyChanged("ProfitLossLiability");
                    OnPropertyChanged("ProfitText");
                    OnPropertyChanged("ProfitIfLoseText");
                }
            }
        }

        /// <summary>
        /// Raises the what-if notifications only; unlike ProfitLossLiability it is not pushed to
        /// the rungs.
        /// </summary>
        public double WhatIfProfitLossLiability
        {
            get { return whatIfProfitLossLiability; }
            set
            {
                if (whatIfProfitLossLiability != value)
                {
                    whatIfProfitLossLiability = value;
                    OnPropertyChanged("WhatIfProfitLossLiability");
                    OnPropertyChanged("WhatIfProfitText");
                    OnPropertyChanged("WhatIfProfitLoseText");
                }
            }
        }

        /// <summary>
        /// Applies one price snapshot in order: mark the runner active and take total matched;
        /// recolour rungs on a status change; handle the last traded price and its history; write
        /// back, lay and matched per rung; pick the best three prices; compute weight of money and
        /// totals; record the mid price, a chart pip and the auto-centre odd. Later steps read
        /// fields set by earlier ones, so the order matters.
        /// </summary>
        public void Refresh(FootballBooksAPI.TO.Selection runner, MarketStatus marketStatus)
        {
            try
            {

                // Sets the runner active on every refresh, overwriting any status set elsewhere
                // whenever a snapshot arrives.
                Status = RunnerStatus.ACTIVE;

                // With no trade data, total matched keeps its previous value and lastTraded stays
                // null, so no history or matched volume is written.
                var tradeData = runner.TradeData != null ? runner.TradeData.Value.TradeDataClass : null;

                if (tradeData != null && tradeData.TotalMatched != null)
                    TotalAmountMatched = tradeData.TotalMatched.Value;

                var lastTraded = tradeData != null && tradeData.LastPriceTraded != null ? tradeData.LastPriceTraded.Value : (double?)default;

                // On a status change each rung gets the new status and new colours. A market that
                // is not open turns every rung red with white text. An open market paints the rung
                // at the last traded price white with dark text and the others blue. marketStatus
                // starts as OPEN, so an open first snapshot skips this block.
                if (this.marketStatus != marketStatus)
                {
                    foreach (var item in ladderData.Values)
                    {
                        item.OddColor = marketStatus != MarketStatus.OPEN ? "#ED1B2E" : lastTraded != null && lastTraded == item.Odd ? "White" : "#243875";
                        item.OddStakesColor = marketStatus != MarketStatus.OPEN ? "#ED1B2E" : lastTraded != null && lastTraded == item.Odd ? "White" : "#243875";
                        item.OddForeground = marketStatus != MarketStatus.OPEN ? "White" : lastTraded != null && lastTraded == item.Odd ? "#463F3D" : "White";
                        item.MarketStatus = marketStatus;
                    }
                    this.marketStatus = marketStatus;
                }

                // The direction of the latest trade against the previous last traded price: 1
                // when the price rose, -1 when it fell, 0 when it did not change or there was no
                // previous price. It is passed to SetMatched below.
                var direction = 0;
                /*Ultima cota negociada*/
                if (lastTraded != null)
                {
                    direction = lastPriceMatched != null && lastPriceMatched != default ? lastPriceMatched == Math.Round(lastTraded.Value, 2) ? 0 : lastPriceMatched < Math.Round(lastTraded.Value, 2) ? 1 : -1 : 0;
                    // History is recorded only when the rounded traded price differs from the
                    // stored one and is a ladder key. A price outside the ladder still updates
                    // LastPriceMatched below, just without a history entry.
                    if (lastPriceMatched != Math.Round(lastTraded.Value, 2) && ladderData.ContainsKey(Math.Round(lastTraded.Value, 2)))
                    {
                        // Resets the previous last-price rung to the normal blue colours, only
                        // while the market is open, before the new rung is highlighted further
                        // down.
                        if (lastPriceMatched != null && lastPriceMatched != default && ladderData.ContainsKey(lastPriceMatched.Value) && marketStatus == MarketStatus.OPEN)
                        {
                            ladderData[lastPriceMatched.Value].OddColor = "#243875";
                            ladderData[lastPriceMatched.Value].OddStakesColor = "#243875";
                            ladderData[lastPriceMatched.Value].OddForeground = "White";
                        }

                        var row = ladderData[Math.Round(lastTraded.Value, 2)];

                        // Adds a chart mark to the newly traded rung: −1 when a previous price
                        // exists and is above the new one, and 1 otherwise, including when there
                        // was no previous price. Equal prices never reach this branch.
                        row.Chart.Add(new LadderChart(lastPriceMatched != null && !(lastPriceMatched < Math.Round(lastTraded.Value, 2)) ? -1 : 1));

                        // Other rungs with chart entries age their newest mark by one margin step.
                        // When the sum of margins plus the entry count passes 50, the oldest entry
                        // is removed, keeping each rung's chart within that budget.
                        foreach (var item in ladderData.Values.Where(l => l.Chart.Count > 0))
                        {
                            if (item.Odd != Math.Round(lastTraded.Value, 2))
                            {
                                item.Chart.Last().Margin += 1;
                                if (item.Chart.Sum(l => l.Margin) + item.Chart.Count > 50)
                                    item.Chart.RemoveAt(0);
                            }
                        }

                        // odds keeps the history of traded rung prices. The oldest is dropped only
                        // when there are more than 50 before the add, so the list holds at most 51
                        // entries.
                        if (odds.Count > 50)
                            odds.RemoveAt(0);

                        odds.Add(row.Odd);
                    }

                    // Stored rounded to two places so it matches the ladder keys used everywhere
                    // else.
                    LastPriceMatched = Math.Round(lastTraded.Value, 2);
                }

                // Highlights the current last-price rung while the market is open; this runs on
                // every refresh, also when the price did not change.
                if (lastPriceMatched != null && lastPriceMatched != default && ladderData.ContainsKey(lastPriceMatched.Value) && marketStatus == MarketStatus.OPEN)
                {
                    ladderData[lastPriceMatched.Value].OddColor = "White";
                    ladderData[lastPriceMatched.Value].OddStakesColor = "White";
                    ladderData[lastPriceMatched.Value].OddForeground = "#463F3D";
                }

                foreach (var info in ladderData.Values)
                {
                    // The snapshot's price ladder is scanned linearly for an entry whose rounded
                    // back price equals the rung odd, and likewise for lay, so the cost grows with
                    // rungs × entries. A missing entry or stake sets 0, which leaves the rung out
                    // of the best-price lists below.
                    var pl = runner.PriceLadder.FirstOrDefault(l => l.Back != null && System.Math.Round(l.Back.Value, 2) == System.Math.Round(info.Odd, 2));
                    info.Back = pl != null && pl.BackMaxStake != null ? pl.BackMaxStake.Value : 0;

                    pl = runner.PriceLadder.FirstOrDefault(l => l.Lay != null && System.Math.Round(l.Lay.Value, 2) == System.Math.Round(info.Odd, 2));
                    info.Lay = pl != null && pl.LayMaxStake != null ? pl.LayMaxStake.Value : 0;


                    // Matched volume at the rung's price is passed with the trade direction to
                    // SetMatched. Rungs without a traded-volume entry keep their previous matched
                    // value.
                    var volumeData = tradeData != null && tradeData.TradedVolume != null ? tradeData.TradedVolume.FirstOrDefault(l => System.Math.Round(l.Price.Value, 2) == System.Math.Round(info.Odd, 2)) : null;
                    if (volumeData != null && volumeData.Size != null)
                        info.SetMatched(volumeData.Size.Value, direction);


                }
                // Best backs are the highest odds with back stake, so stakes at 2.0, 2.02 and 1.98
                // give BackOdd 2.02, BackOdd2 2.0 and BackOdd3 1.98. Best lays below are the
                // lowest odds with lay stake. Missing levels get null and a stake of 0.
                var backs = ladderData.Values.Where(l => l.Back > 0).OrderByDescending(l => l.Odd).ToList();

                BackOdd = backs.Count > 0 ? backs[0].Odd : (double?)default;

                BackOdd2 = backs.Count > 1 ? backs[1].Odd : (double?)default;

                BackOdd3 = backs.Count > 2 ? backs[2].Odd : (double?)default;

                BackValue = backs.Count > 0 ? backs[0].Back : 0;

                BackValue2 = backs.Count > 1 ? backs[1].Back : 0;

                BackValue3 = backs.Count > 2 ? backs[2].Back : 0;

                var lays = ladderData.Values.Where(l => l.Lay > 0).OrderBy(l => l.Odd).ToList();

                LayOdd = lays.Count > 0 ? lays[0].Odd : (double?)default;

                LayOdd2 = lays.Count > 1 ? lays[1].Odd : (double?)default;

                LayOdd3 = lays.Count > 2 ? lays[2].Odd : (double?)default;

                LayValue = lays.Count > 0 ? lays[0].Lay : 0;

                LayValue2 = lays.Count > 1 ? lays[1].Lay : 0;

                LayValue3 = lays.Count > 2 ? lays[2].Lay : 0;

                //calcular WOM

                var b1 = 0d;
                // b1 and b2 are the back stakes at the prices Tool.GetOdd returns for offsets −1
                // and −2 from the best back; l1 and l2 are the lay stakes at offsets +1 and +2
                // from the best lay. The bounds tests skip the lookup near the ends of the price
                // range, and a price that is not a ladder key contributes 0.
                if (backOdd != null && (double)backOdd > 1.01)
                {
                    var odd = Tool.GetOdd((double)backOdd, -1);
                    b1 = ladderData.ContainsKey(odd) ? ladderData[odd].Back : 0;
                }
                var b2 = 0d;
                if (backOdd != null && (double)backOdd > 1.02)
                {
                    var odd = Tool.GetOdd((double)backOdd, -2);
                    b2 = ladderData.ContainsKey(odd) ? ladderData[odd].Back : 0;
                }

                var l1 = 0d;
                if (layOdd != null && (double)layOdd < 1000)
                {
                    var odd = Tool.GetOdd((double)layOdd, 1);
                    l1 = ladderData.ContainsKey(odd) ? ladderData[odd].Lay : 0;
                }

                var l2 = 0d;
                if (layOdd != null && (double)layOdd < 990)
                {
                    var odd = Tool.GetOdd((double)layOdd, 2);
                    l2 = ladderData.ContainsKey(odd) ? ladderData[odd].Lay : 0;
                }

                // Weighted back depth over weighted total depth, using weights inner, middle and
                // outer for the three levels. With weights 1, 0.5 and 0.25, back stakes 100, 40,
                // 20 and lay stakes 50, 20, 40, back is 100 + 20 + 5 = 125, lay is 50 + 10 + 10 =
                // 70, and Wom = 125 / 195 ≈ 0.64. With no stake on either side the result is 0.
                Wom = backValue + b1 + b2 + layValue + l1 + l2 > 0 ? (inner * backValue + middle * b1 + outer * b2) / ((inner * backValue + middle * b1 + outer * b2) + (inner * layValue + middle * l1 + outer * l2)) : 0;

                TotalBack = backValue + b1 + b2;

                TotalLay = layValue + l1 + l2;


                // Mid price, such as 2.02 for back 2.0 and lay 2.04, or 0 when either side is
                // missing. The field is written directly, so BackOrder and LayOrder change without
                // a notification.
                avgOdd = backOdd != null && LayOdd != null ? ((double)backOdd + (double)layOdd) / 2 : 0;

                /* Envia para o chart */
                if (lastPriceMatched != null && status == RunnerStatus.ACTIVE && isMarketActive)
                    pips.Add(new Pip((double)lastPriceMatched, totalAmountMatched, backOdd != null ? (double)backOdd : 1.01, layOdd != null ? (double)layOdd : 1000));


                // Centres the ladder on Tool.GetRealOdd of the mid price when both best prices
                // exist, and falls back to 2 otherwise.
                if (backOdd != null && layOdd != null)
                    LadderAutoCenterOdd = Tool.GetRealOdd(((double)backOdd + (double)layOdd) / 2);
                else
                    LadderAutoCenterOdd = 2;

            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message holds the full text
                // of the original, so callers cannot catch it by the original type. Rungs updated
                // before the failure keep their new values.
                throw new Exception(ex.ToString());
            }
        }

        private Dictionary<double, UnmatchedData> backStakes;
        private Dictionary<double, UnmatchedData> layStakes;
        /// <summary>
        /// Merges the current unmatched data per price into the cache for each side, then walks the
        /// cached prices. A price missing from the input is removed, and its rung gets 0 open
        /// stakes and LAPSE. A price still present copies its unmatched amount and PERSIST or LAPSE
        /// to the rung. A cache {2.0, 2.2} and input {2.2, 2.4} clear 2.0 and update 2.2 and 2.4.
        /// </summary>
        public void RefreshOpenStakes(Dictionary<double, UnmatchedData> unmatchedOrdersBack, Dictionary<double, UnmatchedData> unmatchedOrdersLay)
        {
            try
            {
                foreach (var item in unmatchedOrdersBack)
                {
                    if (!backStakes.ContainsKey(item.Key))
                        backStakes.Add(item.Key, item.Value);
                    else
                        backStakes[item.Key] = item.Value;
                }

                // Keys are copied with ToList because removing entries while enumerating the
                // dictionary's own Keys would throw InvalidOperationException.
                foreach (var stakeKey in backStakes.Keys.ToList())
                {
                    // Each cached price has to be a ladder key; a price not on the ladder throws
                    // KeyNotFoundException, which is wrapped below.
                    var ladder = ladderData[stakeKey];
                    if (!unmatchedOrdersBack.ContainsKey(stakeKey))
                    {
                        backStakes.Remove(stakeKey);
                        ladder.OpenBackStakes = 0;
                        ladder.PersistenceTypeBack = PersistenceType.LAPSE;
                    }
                    else
                    {
                        ladder.OpenBackStakes = backStakes[stakeKey].Unmatched;
                        ladder.PersistenceTypeBack = backStakes[stakeKey].IsPersist ? PersistenceType.PERSIST : PersistenceType.LAPSE;
                    }
                }

                foreach (var item in unmatchedOrdersLay)
                {
                    if (!layStakes.ContainsKey(item.Key))
                        layStakes.Add(item.Key, item.Value);
                    else
                        layStakes[item.Key] = item.Value;
                }

                // Lay side, handled the same way as the back side above.
                foreach (var stakeKey in layStakes.Keys.ToList())
                {
                    var ladder = ladderData[stakeKey];
                    if (!unmatchedOrdersLay.ContainsKey(stakeKey))
                    {
                        layStakes.Remove(stakeKey);
                        ladder.OpenLayStakes = 0;
                        ladder.PersistenceTypeLay = PersistenceType.LAPSE;
                    }
                    else
                    {
                        ladder.OpenLayStakes = layStakes[stakeKey].Unmatched;
                        ladder.PersistenceTypeLay = layStakes[stakeKey].IsPersist ? PersistenceType.PERSIST : PersistenceType.LAPSE;
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// account-api
        /// Lista de qualquer odd que a ordem for colocada nessa seleção
        /// </summary>
        private Dictionary<double, double> matchedBack;
        public Dictionary<double, double> MatchedBack { get { return matchedBack; } }
        private Dictionary<double, double> matchedLay;
        public Dictionary<double, double> MatchedLay { get { return matchedLay; } }

        private List<string> removeStopLossIds;
        public List<string> RemoveStopLossIds { get { return removeStopLossIds; } }

        private List<string> removeTickOffsetIds;
        public List<string> RemoveTickOffsetIds { get { return removeTickOffsetIds; } }

        private double profitAux;
        public double ProfitAux { get { return profitAux; } set { profitAux = value; } }
        private double profitIfLoseAux;
        public double ProfitIfLoseAux { get { return profitIfLoseAux; } set { profitIfLoseAux = value; } }

        /// <summary>
        /// Highest odd with matched volume. It expects at least one rung with Matched above 0,
        /// since FirstOrDefault otherwise yields null and reading Odd throws.
        /// </summary>
        public double TopMatchedOdd { get { return ladderData.Values.Where(l => l.Matched > 0).OrderByDescending(l => l.Odd).FirstOrDefault().Odd; } }

        private List<double> avgWom;
        public List<double> AvgWom { get { return avgWom; } }

        /// <summary>
        /// Average throws on an empty list, so at least one value has to be added to AvgWom before
        /// this is read.
        /// </summary>
        public double AverageWom { get { return avgWom.Average(); } }

        private double refOdd;
        public double RefOdd { get { return refOdd; } set { refOdd = value; } }

        private bool hasMartingale;
        public bool HasMartingale { get { return hasMartingale; } set { hasMartingale = value; } }

        private Side martingaleSide;
        public Side MartingaleSide { get { return martingaleSide; } set { martingaleSide = value; } }

        private int totalEqualsProfit;
        public int TotalEqualsProfit { get { return totalEqualsProfit; } set { totalEqualsProfit = value; } }

        private int totalEqualsProfitAux;
        public int TotalEqualsProfitAux { get { return totalEqualsProfitAux; } set { totalEqualsProfitAux = value; } }

        private Options options;
        private double bfCommission;
        private double inner;
        private double middle;
        private double outer;
        private bool hasProfitLossPercentage;
        private double profitLossLiability;
        private double whatIfProfitLossLiability;
        private bool isFirstTime;
        /// <summary>
        /// Starts as OPEN in the constructor; Refresh compares each incoming status against it to
        /// decide whether to recolour the rungs.
        /// </summary>
        private MarketStatus marketStatus;
        private ConcurrentDictionary<double, double> virtualBack;
        private ConcurrentDictionary<double, double> virtualLay;
        private MarketLineRangeInfo lineRangeInfo;
        private bool percentagePL;
        private double percentagePLStake;

        /// <summary>
        /// Pushes the flag to every rung and re-notifies the five texts that divide by the stake
        /// and scale to a percentage.
        /// </summary>
        public bool PercentagePL
        {
            get { return percentagePL; }
            set
            {
                if (percentagePL != value)
                {
                    percentagePL = value;
                    foreach (var ladderData in this.ladderData.Values)
                    {
                        ladderData.PercentagePL = percentagePL;
                    }
                    OnPropertyChanged("ProfitText");
                    OnPropertyChanged("ProfitIfLoseText");
                    OnPropertyChanged("WhatIfProfitText");
                    OnPropertyChanged("WhatIfProfitLoseText");
                    OnPropertyChanged("LevelText");
                }
            }
        }

        /// <summary>
        /// Pushes the stake to every rung and re-notifies the same five texts, since each one
        /// divides by this value in percentage mode.
        /// </summary>
        public double PercentagePLStake
        {
            get { return percentagePLStake; }
            set
            {
                if (percentagePLStake != value)
                {
                    percentagePLStake = value;
                    foreach (var ladderData in this.ladderData.Values)
                    {
                        ladderData.PercentagePLStake = percentagePLStake;
                    }

                    OnPropertyChanged("ProfitText");
                    OnPropertyChanged("ProfitIfLoseText");
                    OnPropertyChanged("WhatIfProfitText");
                    OnPropertyChanged("WhatIfProfitLoseText");
                    OnPropertyChanged("LevelText");
                }
            }
        }
        /// <summary>
        /// Updates this runner's commission and every rung's, but raises no notification, so the
        /// profit texts show the new commission only at their next notification.
        /// </summary>
        public void SetBetfairCommision(double commission)
        {
            bfCommission = commission;
            foreach (var item in ladderData.Values)
            {
                item.BFCommission = commission;
            }
        }

        /// <summary>
        /// Maps the id of each bet in flight to its odd; a rung shows HasBets while at least one
        /// entry points at its odd.
        /// </summary>
        private Dictionary<string, double> processingBets;
        public int ProcessingBetsCount { get { return processingBets.Count; } }

        /// <summary>
        /// Ignores empty or already-known ids, so a repeated add cannot double-count. The rung is
        /// marked only when the odd is a ladder key.
        /// </summary>
        public void ProcessingBetsAdd(string betId, double odd)
        {
            if (!string.IsNullOrEmpty(betId) && !processingBets.ContainsKey(betId))
            {
                processingBets.Add(betId, odd);

                if (ladderData.ContainsKey(odd))
                {
                    ladderData[odd].HasBets = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Recomputes the rung's visibility from the entries that remain: with bets A and B at 2.5,
        /// removing A keeps the mark and removing B hides it. Returns true only when the id was
        /// present.
        /// </summary>
        public bool ProcessingBetsRemove(string betId)
        {
            if (!string.IsNullOrEmpty(betId) && processingBets.ContainsKey(betId))
            {
                var odd = processingBets[betId];
                processingBets.Remove(betId);

                if (ladderData.ContainsKey(odd))
                {
                    ladderData[odd].HasBets = processingBets.Values.Any(l => l == odd) ? Visibility.Visible : Visibility.Hidden;
                }
                return true;
            }
            return false;
        }

        private Dictionary<double, Ladder> backs;
        private Dictionary<double, Ladder> lays;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable Members

        private Boolean disposedValue = false;

        /// <summary>
        /// ClearAll runs on the first call with disposing true; later calls do nothing because the
        /// flag is then set. A first call with false also sets the flag, so ClearAll does not run
        /// after that.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    ClearAll();
                }
            }
            this.disposedValue = true;
        }

        /// <summary>
        /// Este codigo foi acrecentado a este programa para tratar corretamente
        /// as instancias disponiveis desta classe.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Detaches all PropertyChanged subscribers, empties both bet collections, zeroes the
        /// profit fields, disposes each rung, and empties the ladder and both matched maps.
        /// Afterwards, members that need a rung, such as HasProfit or TopMatchedOdd, throw.
        /// </summary>
        private void ClearAll()
        {
            PropertyChanged = null;

            unmatchedBets.Clear();
            OnPropertyChanged("UnmatchedBets");
            bets.Clear();
            OnPropertyChanged("Bets");
            profit = 0;
            sessionProfit = 0;
            level = 0;
            whatIfProfit = 0;
            whatIfProfitLose = 0;
            profitIfLose = 0;
            OnPropertyChanged("Profit");
            OnPropertyChanged("ProfitText");
            OnPropertyChanged("ProfitColor");
            OnPropertyChanged("Level");
            OnPropertyChanged("LevelText");
            OnPropertyChanged("LevelColor");
            OnPropertyChanged("WhatIfProfit");
            OnPropertyChanged("WhatIfProfitText");
            OnPropertyChanged("WhatIfColor");
            OnPropertyChanged("ProfitIfLose");
            OnPropertyChanged("ProfitIfLoseText");
            OnPropertyChanged("WhatIfLoseColor");
            OnPropertyChanged("WomMin");
            foreach (var item in ladderData.Values)
            {
                item.Dispose();
            }
            ladderData.Clear();
            matchedBack.Clear();
            matchedLay.Clear();
        }
    }
}
