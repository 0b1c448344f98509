/*
 * Code-behind for a WPF panel where a user builds a simple alert from a fixed set of conditions:
 * favourite odd, a pre-live market, match minutes, goals, first scorer, red cards, favourite
 * result and a live market. The constructor fills most combo boxes from shared lists and appends a
 * trailing "none" entry (UC_128). PopulateMarkets must finish loading the market lists before
 * SelectedFields runs, because SelectedFields looks markets up in those lists when restoring an
 * alert being edited. Choosing a market fetches its selections asynchronously. SaveCondition reads
 * every control back and rebuilds LstConditions, adding one Condition per field that is not
 * "none".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;
using Condition = OBRETIX.Core.TO.Alerts.Condition;
using OBRETIX.WPFApp.Strings;

namespace OBRETIX.WPFApp.UserControls
{
    public partial class UCAlertSimple : UserControl
    {
        /// <summary>
        /// Supplies the logger used by every catch block and the asynchronous market and selection
        /// lookups.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Owning alerts view: gives the current EventType, the IsEdit flag and the AlertEdit being
        /// edited, and opens the advanced editor.
        /// </summary>
        private UCAlerts ucAlerts;

        /// <summary>
        /// Market last chosen in the pre-live combo; PopulateSelectionsPreLive uses its MarketType
        /// to fetch selections and skips the fetch while it is null.
        /// </summary>
        private EventType selectedMarketPreLive;
        /// <summary>
        /// Market last chosen in the live combo; it plays the same role for PopulateSelectionsLive.
        /// </summary>
        private EventType selectedMarketLive;

        /// <summary>
        /// Replaced with a new collection on every SaveCondition call, so a reference taken before
        /// a save keeps the old conditions.
        /// </summary>
        private ObservableCollection<Condition> lstConditions;

        /// <summary>
        /// Set by SaveCondition: true when the pre-live matched-volume text cannot be parsed, false
        /// when it can.
        /// </summary>
        private bool hasConditionErrorPreLive;
        /// <summary>
        /// Same flag as the pre-live one, for the live matched-volume text.
        /// </summary>
        private bool hasConditionErrorLive;

        /// <summary>
        /// Exposes the conditions built by the last SaveCondition; the setter swaps the whole
        /// collection.
        /// </summary>
        public ObservableCollection<Condition> LstConditions
        {
            get { return lstConditions; }
            set { lstConditions = value; }
        }

        public bool HasConditionErrorLive
        {
            get { return hasConditionErrorLive; }
            set { hasConditionErrorLive = value; }
        }

        public bool HasConditionErrorPreLive
        {
            get { return hasConditionErrorPreLive; }
            set { hasConditionErrorPreLive = value; }
        }

        /// <summary>
        /// Both dependencies must be non-null, since every other method reaches through them
        /// without checking.
        /// </summary>
        public UCAlertSimple(Factory wtFactory, UCAlerts ucAlerts)
        {
            InitializeComponent();

            this.wtFactory = wtFactory;
            this.ucAlerts = ucAlerts;

            this.lstConditions = new ObservableCollection<Condition>();

            this.hasConditionErrorPreLive = false;
            this.hasConditionErrorLive = false;

            // The condition lists end with the "none" entry that SaveCondition stores as -1.
            var lists = new Dictionary<ComboBox, List<string>>
            {
                { this.cmbSelectFavourite, Util.Util.AlertFavourites }, { this.cmbMinutesMatchLive, Util.Util.AlertMinutes },
                { this.cmbTotalGoalsScored, Util.Util.AlertGoals }, { this.cmbTotalGoalsDifference, Util.Util.AlertGoals },
                { this.cmbHomeScore, Util.Util.AlertGoals }, { this.cmbAwayScore, Util.Util.AlertGoals }, { this.cmbFirstScore, Util.Util.AlertSides },
                { this.cmbRedCards, Util.Util.AlertSides }, { this.cmbFavouriteResult, Util.Util.AlertResults }, { this.cmbMinutesMarketLive, Util.Util.AlertMinutes }
            };
            foreach (var list in lists)
            {
                // Append builds a new sequence, so the shared Util lists are not changed; the last
                // index of each combo is always the "none" entry.
                list.Key.ItemsSource = list.Value.Append(Strings.Strings.UC_128).ToList();
            }
            // The signal combos get no trailing "none" entry, so SaveCondition stores their
            // SelectedIndex as it stands, with no -1 mapping.
            this.cmbSelectSignalPreLive.ItemsSource = Util.Util.AlertSignals;
            this.cmbSelectSignalOddMarketLive.ItemsSource = Util.Util.AlertSignals;

            //Favourite Odd
            this.cmbSelectFavourite.SelectedIndex = this.cmbSelectFavourite.Items.Count - 1;
        }

        #region Methods

        /// <summary>
        /// Left empty; setup happens in the constructor and the public Populate/Selected calls.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Restores the controls from ucAlerts.AlertEdit when editing. It does nothing unless the
        /// owner has an EventType and IsEdit is set. Each value comes from the first condition of
        /// the matching ConditionsType, or falls back to the "none" entry or a default odd of 1.01.
        /// </summary>
        public void SelectedFields()
        {
            try
            {
                // The market combos must already have an ItemsSource from PopulateMarkets.
                // Otherwise OfType on a null source throws, and the catch logs it with the
                // remaining controls left unchanged.
                if (ucAlerts != null && ucAlerts.EventType != null && ucAlerts.IsEdit)
                {
                    //Favourite Odd
                    cmbSelectFavourite.SelectedIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteOdd) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteOdd).FavouriteIndex : this.cmbSelectFavourite.Items.Count - 1;
                    // With no FavoriteOdd condition the text box shows 1.01, the same default used
                    // for both selection odds below.
                    favouriteOddTextBox.Text = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteOdd) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteOdd).FavouriteOdd.ToString() : "1.01";

                    //PreLive
                    string marketPreLive = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive).MarketType : null;
                    // When there is no MarketPreLive condition, each pre-live value falls back to
                    // a default: null market, volume 0, selection -1 (mapped to "none" below), odd
                    // 1.01 and the last signal index.
                    double matchedVolumePreLive = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive).MatchedVolumePreLive : 0;
                    int selectionPreLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive).SelectionPreLiveIndex : -1;
                    double oddSelectionPreLive = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive).OddSelectionPreLive : 1.01;
                    int signalOddSelectionPreLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketPreLive).SignalOddSelectionPreLiveIndex : this.cmbSelectSignalPreLive.Items.Count - 1;

                    // Matches by Name; if no loaded market has that name, the combo ends up with
                    // no selection.
                    cmbSelectMarketPreLive.SelectedItem = cmbSelectMarketPreLive.ItemsSource.OfType<EventType>().FirstOrDefault(l => l.Name == marketPreLive);
                    // The text uses the current culture's ToString, while SaveCondition later
                    // turns commas into dots before parsing with the invariant culture.
                    preLiveMatchedTextBox.Text = matchedVolumePreLive.ToString();
                    // A stored -1 means "none" and maps back to the last entry, the reverse of
                    // SaveCondition. Example: with 4 selections plus "none", -1 selects index 4.
                    cmbSelectSelectionPreLive.SelectedIndex = selectionPreLiveIndex == -1 ? cmbSelectSelectionPreLive.Items.Count - 1 : selectionPreLiveIndex;
                    // Applied without a -1 check, since the signal list has no "none" entry and
                    // SaveCondition stores the raw index.
                    cmbSelectSignalPreLive.SelectedIndex = signalOddSelectionPreLiveIndex;
                    selectionOddTextBox.Text = oddSelectionPreLive.ToString();

                    //Live
                    int minutesMatchLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MinutesMatchLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MinutesMatchLive).MinutesMatchLiveIndex : this.cmbMinutesMatchLive.Items.Count - 1;
                    int goalsScoredTotal = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredTotal) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredTotal).GoalsScoredTotalIndex : this.cmbTotalGoalsScored.Items.Count - 1;
                    int goalsScoredDifference = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredDifference) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredDifference).GoalsScoredDifferenceIndex : this.cmbTotalGoalsDifference.Items.Count - 1;
                    // Home and away scores share one GoalsScoredHomeAndAway condition, matching
                    // how SaveCondition stores them together.
                    int goalsScoredHome = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredHomeAndAway) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredHomeAndAway).GoalsScoredHomeIndex : this.cmbHomeScore.Items.Count - 1;
                    int goalsScoredAway = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredHomeAndAway) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredHomeAndAway).GoalsScoredAwayIndex : this.cmbAwayScore.Items.Count - 1;
                    int goalsScoredFirst = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredFirst) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.GoalsScoredFirst).FirstScoreIndex : this.cmbFirstScore.Items.Count - 1;
                    int redCards = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.RedCards) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.RedCards).RedCardsIndex : this.cmbRedCards.Items.Count - 1;
                    int favoriteResult = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteResult) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.FavoriteResult).FavouriteResultIndex : this.cmbFavouriteResult.Items.Count - 1;

                    //Market Live
                    int minutesMarketLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).MinutesMarketLiveIndex : this.cmbMinutesMarketLive.Items.Count - 1;
                    // An empty string marks "no live market" and selects the UC_128 entry below.
                    string marketLive = (ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).MarketType : "");
                    double matchedVolumeLive = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).MatchedVolumeLive : 0;
                    int selectionLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).SelectionLiveIndex : this.cmbSelectionLive.Items.Count - 1;
                    double oddSelectionLive = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).OddSelectionLive : 1.01;
                    int signalOddSelectionLiveIndex = ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive) != null ? ucAlerts.AlertEdit.Conditions.FirstOrDefault(l => l.ConditionsType is Conditions.MarketLive).SignalOddSelectionLiveIndex : this.cmbSelectSignalOddMarketLive.Items.Count - 1;

                    //Live
                    cmbMinutesMatchLive.SelectedIndex = minutesMatchLiveIndex == -1 ? cmbMinutesMatchLive.Items.Count - 1 : minutesMatchLiveIndex;
                    cmbTotalGoalsScored.SelectedIndex = goalsScoredTotal == -1 ? cmbTotalGoalsScored.Items.Count - 1 : goalsScoredTotal;
                    cmbTotalGoalsDifference.SelectedIndex = goalsScoredDifference == -1 ? cmbTotalGoalsDifference.Items.Count - 1 : goalsScoredDifference;
                    cmbHomeScore.SelectedIndex = goalsScoredHome == -1 ? cmbHomeScore.Items.Count - 1 : goalsScoredHome;
                    cmbAwayScore.SelectedIndex = goalsScoredAway == -1 ? cmbAwayScore.Items.Count - 1 : goalsScoredAway;
                    cmbFirstScore.SelectedIndex = goalsScoredFirst == -1 ? cmbFirstScore.Items.Count - 1 : goalsScoredFirst;
                    cmbRedCards.SelectedIndex = redCards == -1 ? cmbRedCards.Items.Count - 1 : redCards;
                    cmbFavouriteResult.SelectedIndex = favoriteResult == -1 ? cmbFavouriteResult.Items.Count - 1 : favoriteResult;

                    //Market Live
                    cmbMinutesMarketLive.SelectedIndex = minutesMarketLiveIndex == -1 ? cmbMinutesMarketLive.Items.Count - 1 : minutesMarketLiveIndex;
                    // The UC_128 entry exists in this list only because PopulateMarkets appended
                    // an EventType named UC_128 to it.
                    cmbMarketsLive.SelectedItem = (marketLive == "" ? cmbMarketsLive.ItemsSource.OfType<EventType>().FirstOrDefault(l => l.Name == Strings.Strings.UC_128) : cmbMarketsLive.ItemsSource.OfType<EventType>().FirstOrDefault(l => l.Name == marketLive));
                    liveMatchedTextBox.Text = matchedVolumeLive.ToString();
                    // The live selection list is refilled asynchronously after the market changes,
                    // so this index applies to whatever list is in place when this line runs.
                    cmbSelectionLive.SelectedIndex = selectionLiveIndex == -1 ? cmbSelectionLive.Items.Count - 1 : selectionLiveIndex;
                    cmbSelectSignalOddMarketLive.SelectedIndex = signalOddSelectionLiveIndex;
                    selectionLiveOddTextBox.Text = oddSelectionLive.ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Loads the market types for ucAlerts.EventType into both market combos. Because it is
        /// async void, callers cannot await it; SelectedFields should only run once the lists are
        /// in place.
        /// </summary>
        public async void PopulateMarkets()
        {
            try
            {
                // Clearing the sources deselects the combos. This can raise SelectionChanged with
                // a null item, and the selection loaders then skip their fetch.
                cmbSelectMarketPreLive.ItemsSource = null;
                cmbMarketsLive.ItemsSource = null;

                List<string> lstMarketsName = new List<string>();
                // Both combos stay empty until this await completes; a failed fetch is logged and
                // leaves them empty.
                List<EventType> markets = await wtFactory.GetMarketTypes(ucAlerts.EventType.Id);
                // The pre-live list gets no "none" entry, so a pre-live market is always either
                // chosen or absent.
                cmbSelectMarketPreLive.ItemsSource = markets;
                // The live list ends with UC_128, the entry that means no live market.
                cmbMarketsLive.ItemsSource = markets.Concat(new[] { new EventType("-1", Strings.Strings.UC_128) }).ToList();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Reads every control into locals and rebuilds LstConditions with one Condition per active
        /// field. Each Condition carries the full set of values; only its ConditionsType, label and
        /// order differ. An exception part way through is logged and leaves the new collection
        /// empty, because every parse and cast happens before the first Add.
        /// </summary>
        public void SaveCondition()
        {
            try
            {
                // Reset first, so a failed save yields an empty list rather than stale conditions.
                this.lstConditions = new ObservableCollection<Condition>();
                // Order numbering: the pre-live condition takes 1, the favourite takes 2, and each
                // later condition takes the next number. Example: pre-live set, no favourite,
                // minutes and red cards set gives orders 1, 2, 3. Adding a favourite gives 1, 2,
                // 3, 4.
                int order = 2;

                //Favourite Odd
                double matchedInt = 0;

                // The last index is the "none" entry and is stored as -1; any other index is kept
                // as it is.
                int faviourite = cmbSelectFavourite.SelectedIndex == cmbSelectFavourite.Items.Count - 1 ? -1 : cmbSelectFavourite.SelectedIndex;
                // Commas are turned into dots and parsed with the invariant culture, so "2,50" and
                // "2.50" both give 2.5. Text that cannot be converted throws, and the catch ends
                // the save.
                double favouriteOdd = Convert.ToDouble(favouriteOddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);

                //Market PreLive
                string marketPreLive = ((EventType)cmbSelectMarketPreLive.SelectedItem).Name;
                Double matchedVolumePreLive = 0;
                // Unlike the odds, a bad volume does not stop the save: the volume stays 0 and the
                // error flag is raised for the caller to check.
                if (Double.TryParse(preLiveMatchedTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out matchedInt))
                {
                    matchedVolumePreLive = matchedInt;
                    hasConditionErrorPreLive = false;
                }
                else
                {
                    hasConditionErrorPreLive = true;
                }
                int selectionPreLive = cmbSelectSelectionPreLive.SelectedIndex == cmbSelectSelectionPreLive.Items.Count - 1 ? -1 : cmbSelectSelectionPreLive.SelectedIndex;
                double oddSelectionPreLive = Convert.ToDouble(selectionOddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                // Raw index, because the signal combo has no "none" entry.
                int signalOddSelectionPreLive = cmbSelectSignalPreLive.SelectedIndex;

                //Live
                int minutesMatchLive = cmbMinutesMatchLive.SelectedIndex == cmbMinutesMatchLive.Items.Count - 1 ? -1 : cmbMinutesMatchLive.SelectedIndex;
                int totalGoals = cmbTotalGoalsScored.SelectedIndex == cmbTotalGoalsScored.Items.Count - 1 ? -1 : cmbTotalGoalsScored.SelectedIndex;
                int differenceGoals = cmbTotalGoalsDifference.SelectedIndex == cmbTotalGoalsDifference.Items.Count - 1 ? -1 : cmbTotalGoalsDifference.SelectedIndex;
                int homeScore = cmbHomeScore.SelectedIndex == cmbHomeScore.Items.Count - 1 ? -1 : cmbHomeScore.SelectedIndex;
                int awayScore = cmbAwayScore.SelectedIndex == cmbAwayScore.Items.Count - 1 ? -1 : cmbAwayScore.SelectedIndex;
                int firstScore = cmbFirstScore.SelectedIndex == cmbFirstScore.Items.Count - 1 ? -1 : cmbFirstScore.SelectedIndex;
                int redCards = cmbRedCards.SelectedIndex == cmbRedCards.Items.Count - 1 ? -1 : cmbRedCards.SelectedIndex;
                int favoriteResult = cmbFavouriteResult.SelectedIndex == cmbFavouriteResult.Items.Count - 1 ? -1 : cmbFavouriteResult.SelectedIndex;

                //Market Live
                int minutesMarketLive = cmbMinutesMarketLive.SelectedIndex == cmbMinutesMarketLive.Items.Count - 1 ? -1 : cmbMinutesMarketLive.SelectedIndex;
                // The live market is stored by name; the UC_128 name marks "no live market" in the
                // check at the end.
                string marketLive = ((EventType)cmbMarketsLive.SelectedItem).Name == Strings.Strings.UC_128 ? Strings.Strings.UC_128 : ((EventType)cmbMarketsLive.SelectedItem).Name;
                Double matchedVolumeLive = 0;
                // Same parse and flag rules as the pre-live volume, tracked in the separate live
                // flag.
                if (Double.TryParse(liveMatchedTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out matchedInt))
                {
                    matchedVolumeLive = matchedInt;
                    hasConditionErrorLive = false;
                }
                else
                {
                    hasConditionErrorLive = true;
                }
                int selectionLive = cmbSelectionLive.SelectedIndex == cmbSelectionLive.Items.Count - 1 ? -1 : cmbSelectionLive.SelectedIndex;
                // Throws on unconvertible text just as the other odd boxes do.
                double oddSelectionLive = Convert.ToDouble(selectionLiveOddTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                int signalOddSelectionLive = cmbSelectSignalOddMarketLive.SelectedIndex;

                // The pre-live condition is added whenever the selected market has a non-null
                // name, and it always takes order 1.
                if (marketPreLive != null)
                {
                    order = 1;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.MarketPreLive,
                        OBRETIX.WPFApp.Strings.Strings.Alert_34, order));
                }
                // Sets order to 2 outright rather than incrementing it, so the favourite is
                // numbered 2 whether or not a pre-live condition came first.
                if (faviourite != -1)
                {
                    order = 2;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.FavoriteOdd,
                        OBRETIX.WPFApp.Strings.Strings.Alert_35, order));
                }
                // From here on each active field takes the next order number in the fixed sequence
                // below.
                if (minutesMatchLive != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.MinutesMatchLive,
                        OBRETIX.WPFApp.Strings.Strings.Alert_36, order));
                }
                if (totalGoals != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.GoalsScoredTotal,
                        OBRETIX.WPFApp.Strings.Strings.Alert_37, order));
                }
                if (differenceGoals != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.GoalsScoredDifference,
                        OBRETIX.WPFApp.Strings.Strings.Alert_38, order));
                }
                // Home and away form one condition, added when either side is set; the other side
                // stays -1 inside it.
                if (homeScore != -1 || awayScore != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.GoalsScoredHomeAndAway,
                        OBRETIX.WPFApp.Strings.Strings.Alert_39, order));
                }
                if (firstScore != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.GoalsScoredFirst,
                        OBRETIX.WPFApp.Strings.Strings.Alert_40, order));
                }
                if (redCards != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.RedCards,
                        OBRETIX.WPFApp.Strings.Strings.Alert_41, order));
                }
                if (favoriteResult != -1)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.FavoriteResult,
                        OBRETIX.WPFApp.Strings.Strings.Alert_42, order));
                }
                // Added last, only when a real market (not the UC_128 entry) is selected.
                if (marketLive != Strings.Strings.UC_128)
                {
                    order++;
                    lstConditions.Add(new Condition(faviourite, favouriteOdd, marketPreLive, matchedVolumePreLive, selectionPreLive, oddSelectionPreLive,
                        signalOddSelectionPreLive, minutesMatchLive, totalGoals, differenceGoals, homeScore, awayScore, redCards, firstScore, favoriteResult,
                        minutesMarketLive, marketLive, matchedVolumeLive, selectionLive, oddSelectionLive, signalOddSelectionLive, Conditions.MarketLive,
                        OBRETIX.WPFApp.Strings.Strings.Alert_43, order));
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Fetches the selections for the chosen pre-live market and event. It is async void and
        /// fire-and-forget, started from the SelectionChanged handler.
        /// </summary>
        private async void PopulateSelectionsPreLive()
        {
            try
            {
                if (selectedMarketPreLive != null)
                {
                    // Ends with the "none" entry that SaveCondition stores as -1.
                    cmbSelectSelectionPreLive.ItemsSource = (await wtFactory.GetMarketTypeSelections(ucAlerts.EventType.Id, selectedMarketPreLive.MarketType)).Append(Strings.Strings.UC_128).ToList();
                }
            }
            catch (Exception ex)
            {
                // Failed fetches are only logged, so the selection combo keeps its previous items.
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Live counterpart of PopulateSelectionsPreLive; it also appends UC_128, so the last index
        /// means "none".
        /// </summary>
        private async void PopulateSelectionsLive()
        {
            try
            {
                if (selectedMarketLive != null)
                {
                    // When the UC_128 placeholder market is selected, the fetch still runs, using
                    // the placeholder EventType's MarketType.
                    cmbSelectionLive.ItemsSource = (await wtFactory.GetMarketTypeSelections(ucAlerts.EventType.Id, selectedMarketLive.MarketType)).Append(Strings.Strings.UC_128).ToList();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region Buttons Events

        /// <summary>
        /// On leaving the box, text that parses is rewritten in Tool.OddText format; text that does
        /// not parse is left as typed.
        /// </summary>
        private void favouriteOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(favouriteOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    favouriteOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the favourite odd up: the parsed value goes through Tool.GetRealOdd, then
        /// Tool.GetOdd with a step of +1, and the result is shown via OddText. Unparseable text is
        /// left unchanged.
        /// </summary>
        private void favouriteOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(favouriteOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), 1);
                    favouriteOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as the up handler, with a step of -1.
        /// </summary>
        private void favouriteOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(favouriteOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), -1);
                    favouriteOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Formats the pre-live selection odd on focus loss, using the same parse rules as the
        /// favourite odd box.
        /// </summary>
        private void selectionOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    selectionOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the pre-live selection odd up by one with Tool.GetOdd.
        /// </summary>
        private void selectionOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), 1);
                    selectionOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the pre-live selection odd down by one with Tool.GetOdd.
        /// </summary>
        private void selectionOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), -1);
                    selectionOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Formats the live selection odd on focus loss, using the same parse rules.
        /// </summary>
        private void selectionLiveOddTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionLiveOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    selectionLiveOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the live selection odd up by one with Tool.GetOdd.
        /// </summary>
        private void selectionLiveOddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionLiveOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), 1);
                    selectionLiveOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the live selection odd down by one with Tool.GetOdd.
        /// </summary>
        private void selectionLiveOddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double oddD = 0;
                if (Double.TryParse(selectionLiveOddTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out oddD))
                {
                    oddD = Tool.GetOdd(Tool.GetRealOdd(oddD), -1);
                    selectionLiveOddTextBox.Text = Tool.OddText(oddD);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Records the chosen live market and starts reloading its selections. The reload is not
        /// awaited, so this handler returns before the list changes.
        /// </summary>
        private void cmbMarketsLive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Can be null when PopulateMarkets clears the source, in which case the reload is
                // skipped.
                selectedMarketLive = (EventType)cmbMarketsLive.SelectedItem;
                PopulateSelectionsLive();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Pre-live counterpart: records the market and starts the asynchronous selection reload.
        /// </summary>
        private void cmbSelectMarketPreLive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                selectedMarketPreLive = (EventType)cmbSelectMarketPreLive.SelectedItem;
                PopulateSelectionsPreLive();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Hands control to the owning view to switch to the advanced alert editor.
        /// </summary>
        private void advancedAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ucAlerts.ShowAlertAdvanced();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion
    }
}
