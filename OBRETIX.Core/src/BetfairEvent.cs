/*
 * Models one event and the markets under it as a bindable object, and raises PropertyChanged so
 * bound views refresh when values change. The constructor copies identity data, splits the name
 * into home and away teams, and creates an idle timer for the bet-delay countdown. AddMarket
 * subscribes to each market's PropertyChanged, and MarketChanged turns market changes into
 * event-level values: summed profit and matched volume, any-market flags, and a status picked by
 * priority. Many read-only display properties (colours, texts, icon paths) are derived from
 * profit, hasCashOut and the markets, so their setters also raise notifications for those
 * dependent names. While a bet delay is active, the timer callback redraws the countdown text and
 * progress value again and again until the delay's end time passes.
 */
namespace OBRETIX.Core.TO
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using OBRETIX.BetfairAPI.TO;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Class to load a betfair event.
    /// </summary>
    public class BetfairEvent : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain backing fields for the event's data. Only some of them are exposed through setters
        /// that raise notifications.
        /// </summary>
        private string id, name, eventTypeId, eventTypeName, countryCode, venue, competitionId, competitionName, countryFlag, homeTeam, awayTeam, separator, betDelayText, pingText, statusText, raceStatus;
        private DateTime startDate, betDelayEnd;
        private double profit, totalMatched;
        private APIStatus.BetfairStatus betfairStatus;
        private MarketDescription description;
        /// <summary>
        /// Stays null until a market reports a score. SeparatorIn checks for null to choose between
        /// the score's result and the separator text.
        /// </summary>
        private Score score;

        /// <summary>
        /// Created empty in the constructor and returned through Selections. Nothing in this class
        /// adds to it.
        /// </summary>
        private List<Selection> selections;

        #region NotifyPropertyChanged

        /// <summary>
        /// Starts at 1 in the constructor. MarketChanged later copies it from a chosen market when
        /// a State change arrives.
        /// </summary>
        private int statusInt;
        private int cashOutBuffer;
        private bool hasCashOut;
        private bool addStake;
        private bool editStake;
        private bool isBetDelay;
        private bool hasVideo;
        private bool hasData;
        private bool isTickOfSetActive;
        private bool isStopLossActive;
        private bool persistenceEnable;
        private bool bspMarket;
        private bool isInPlay;
        private int betDelayMax;
        private int betDelayValue;
        private int betDelay;
        /// <summary>
        /// Created idle, with both due time and period set to Timeout.Infinite. It is armed only by
        /// the IsBetDelay setter and by betDelayCallback, and it always runs as a one-shot timer
        /// that is re-armed by hand.
        /// </summary>
        private Timer betDelayTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event 
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that unsubscribes on another
            // thread between the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// name must not be null, because the constructor calls name.Contains on it. startDate is
        /// assigned before the team split, because the fallback branch reads Hour, which formats
        /// startDate.
        /// </summary>
        public BetfairEvent(string id, string name, string eventTypeId, string eventTypeName, string countryCode, string venue, string competitionId, string competitionName, DateTime startDate, string countryFlag, APIStatus.BetfairStatus betfairStatus)
        {
            try
            {
                this.id = id;
                this.name = name;
                this.eventTypeId = eventTypeId;
                this.eventTypeName = eventTypeName;
                this.countryCode = countryCode;
                this.venue = venue;
                this.competitionId = competitionId;
                this.competitionName = competitionName;
                this.startDate = startDate;
                this.countryFlag = countryFlag;
                // The markets collection is created here and starts empty. AddMarket is the way in
                // that also wires up aggregation. Markets added straight through the Markets
                // property get no MarketChanged subscription.
                this.markets = new ObservableCollection<Market>();
                this.profit = 0;
                this.totalMatched = 0;
                this.score = null;
                this.hasCashOut = false;
                this.addStake = false;
                this.editStake = false;
                this.isBetDelay = false;
                this.betDelayEnd = DateTime.Now;
                this.betDelayText = string.Empty;
                this.betDelayMax = 0;
                this.betDelayValue = 0;
                // The callback runs on a thread-pool thread. Any PropertyChanged raised from
                // betDelayCallback therefore arrives off the creating thread.
                this.betDelayTimer = new Timer(betDelayCallback, null, Timeout.Infinite, Timeout.Infinite);

                this.homeTeam = string.Empty;
                this.awayTeam = string.Empty;
                this.separator = string.Empty;
                // The checks run in order " v ", " x ", " @ ", " vs ", each with spaces on both
                // sides. "Arsenal v Chelsea" gives home "Arsenal", away "Chelsea" and separator
                // "v". "A vs B" does not match " v ", because "v" is followed by "s" and not a
                // space, so it reaches the last branch.
                if (name.Contains(" v "))
                {
                    // Only the first two pieces of the split are used. If the delimiter appears
                    // twice, whatever follows the second one is dropped from the away team.
                    this.homeTeam = name.Split(new string[] { " v " }, StringSplitOptions.None)[0];
                    this.awayTeam = name.Split(new string[] { " v " }, StringSplitOptions.None)[1];
                    this.separator = "v";
                }
                else if (name.Contains(" x "))
                {
                    this.homeTeam = name.Split(new string[] { " x " }, StringSplitOptions.None)[0];
                    this.awayTeam = name.Split(new string[] { " x " }, StringSplitOptions.None)[1];
                    this.separator = "x";
                }
                else if (name.Contains(" @ "))
                {
                    this.homeTeam = name.Split(new string[] { " @ " }, StringSplitOptions.None)[0];
                    this.awayTeam = name.Split(new string[] { " @ " }, StringSplitOptions.None)[1];
                    this.separator = "@";
                }
                else if (name.Contains(" vs "))
                {
                    this.homeTeam = name.Split(new string[] { " vs " }, StringSplitOptions.None)[0];
                    this.awayTeam = name.Split(new string[] { " vs " }, StringSplitOptions.None)[1];
                    this.separator = "vs";
                }
                else
                {
                    // If no delimiter is found, both teams stay empty and the separator holds the
                    // start hour plus the full name. For example, a start time of 14:30 and the
                    // name "Race 1" give "14:30 Race 1".
                    this.separator = string.Format("{0} {1}", this.Hour, name);
                }
                #region Settings
                this.hasVideo = false;
                this.hasData = false;
                this.isTickOfSetActive = false;
                this.isStopLossActive = false;
                #endregion
                this.pingText = string.Empty;
                this.statusText = string.Empty;
                this.statusInt = 1;
                this.isInPlay = false;
                this.betfairStatus = betfairStatus;
                this.description = new MarketDescription();
                this.raceStatus = string.Empty;
                this.cashOutBuffer = 0;
                this.persistenceEnable = false;
                this.bspMarket = false;
                this.selections = new List<Selection>();
                this.betDelay = 0;
            }
            catch
            {
                throw;
            }
        }

        #region Properties

        #region Public Properties (Get Only)

        /// <summary>
        /// Event's id.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Event's name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Event's event type id.
        /// </summary>
        public string EventTypeId
        {
            get
            {
                return this.eventTypeId;
            }
        }

        /// <summary>
        /// Event's event type name.
        /// </summary>
        public string EventTypeName
        {
            get
            {
                return this.eventTypeName;
            }
        }

        /// <summary>
        /// Event's event type name short.
        /// </summary>
        public string EventTypeNameShort
        {
            get
            {
                // Returns only the first character of the event type name. For example, "Soccer"
                // gives "S". The name must be non-empty, or the indexer throws.
                return this.eventTypeName[0].ToString();
            }
        }

        /// <summary>
        /// Event's country code.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return this.countryCode;
            }
        }

        /// <summary>
        /// Event's venue.
        /// </summary>
        public string Venue
        {
            get
            {
                return this.venue;
            }
        }

        /// <summary>
        /// Event's competition id.
        /// </summary>
        public string CompetitionId
        {
            get
            {
                return this.competitionId;
            }
        }

        /// <summary>
        /// Event's competition name.
        /// </summary>
        public string CompetitionName
        {
            get
            {
                return this.competitionName;
            }
        }

        /// <summary>
        /// Event's competition name or venue (only what was not null).
        /// </summary>
        public string CompetitionText
        {
            get
            {
                // The choice depends on whether competitionId is empty, not on competitionName.
                // With no competition id the venue is shown, even if a competition name was
                // passed.
                if (string.IsNullOrEmpty(competitionId))
                {
                    return this.venue;
                }
                else
                {
                    return this.competitionName;
                }
            }
        }

        /// <summary>
        /// Event's start date.
        /// </summary>
        public DateTime StartDate
        {
            get { return startDate; }
            // The setter raises no notification and does not rebuild the separator made in the
            // constructor. Views bound to Hour or StartDateText keep showing the old time.
            set { startDate = value; }
        }

        /// <summary>
        /// Event's start date string.
        /// </summary>
        public string StartDateText
        {
            get
            {
                // Formats day/month/year with a 24-hour clock. For example, 5 March at 9:07 PM
                // becomes "05/03/yyyy 21:07", with the year in four digits.
                return this.startDate.ToString("dd/MM/yyyy HH:mm");
            }
        }

        /// <summary>
        /// Event's start hour (format 24 hour).
        /// </summary>
        public string Hour
        {
            get
            {
                return this.startDate.ToString("HH:mm");
            }
        }

        /// <summary>
        /// Event's country flag name.
        /// </summary>
        public string CountryFlag
        {
            get
            {
                return this.countryFlag;
            }
        }

        /// <summary>
        /// Event's event type icon.
        /// </summary>
        public string EventTypeIcon
        {
            get
            {
                // The path is built from the event type id. For example, id "1" gives
                // "Resources/s1.png". EventTypeIconWhite uses the "ws" prefix instead.
                return string.Format("Resources/s{0}.png", this.eventTypeId);
            }
        }

        /// <summary>
        /// Event's event type icon white.
        /// </summary>
        public string EventTypeIconWhite
        {
            get
            {
                return string.Format("Resources/ws{0}.png", this.eventTypeId);
            }
        }

        /// <summary>
        /// Event's venue or competition what is not null;
        /// </summary>
        public string CompetitionDetails
        {
            get
            {
                // The choice depends on whether competitionName is empty, unlike CompetitionText,
                // which checks competitionId.
                if (!string.IsNullOrEmpty(competitionName)) return this.competitionName;
                return this.venue;
            }
        }

        #endregion

        #region Profit

        /// <summary>
        /// Set or Get the profit. Change the profit color.
        /// </summary>
        public double Profit
        {
            get { return profit; }
            set
            {
                // An equal value returns early, so MarketChanged can reassign the same sum without
                // causing a burst of notifications.
                if (profit == value) return;
                profit = value;
                // Every name raised here is a property whose getter reads profit. The view
                // re-reads the text, the colour and all cash-out visuals after any change in
                // profit.
                OnPropertyChanged("ProfitText");
                OnPropertyChanged("Profit");
                OnPropertyChanged("ProfitColor");
                OnPropertyChanged("HasCashOut");
                OnPropertyChanged("CashOutValueBorderColor");
                OnPropertyChanged("CashOutValueBackgroundColor");
                OnPropertyChanged("CashOutValueForegroundColor");
                OnPropertyChanged("CashOutButtonBorderColor");
                OnPropertyChanged("CashOutButtonBackgroundColor");
                OnPropertyChanged("CashOutButtonImage");
            }
        }

        /// <summary>
        /// Get Profit string.
        /// </summary>
        public string ProfitText
        {
            get { return profit.ToString("N2"); }
        }

        /// <summary>
        /// Get the profit color.
        /// </summary>
        public string ProfitColor
        {
            get
            {
                // Profit is rounded to two decimals before its sign is tested. For example, 0.004
                // rounds to 0.00 and gets the neutral colour, while -0.006 rounds to -0.01 and
                // gets the negative colour. The cash-out colours below test the unrounded value.
                if (Math.Round(profit, 2) > 0.000000000)
                {
                    return "#5AB964";
                }
                else if (Math.Round(profit, 2) < 0.000000000)
                {
                    return "#ED1B2E";
                }
                return "#463F3D";
            }
        }

        #endregion

        #region TotalMatched

        /// <summary>
        /// Set or Get the total matched.
        /// </summary>
        public double TotalMatched
        {
            get { return totalMatched; }
            set
            {
                // An unchanged total returns early and raises nothing.
                if (totalMatched == value) return;
                totalMatched = value;
                OnPropertyChanged("TotalMatched");
                // TotalMatchedText depends on the same field, so it is refreshed together with
                // TotalMatched.
                OnPropertyChanged("TotalMatchedText");
            }
        }

        /// <summary>
        /// Get total matched string.
        /// </summary>
        public string TotalMatchedText
        {
            get { return totalMatched.ToString("N2"); }
        }

        #endregion

        #region Score

        /// <summary>
        /// Event's home team.
        /// <para /> Get Only
        /// </summary>
        public string HomeTeam
        {
            get { return homeTeam; }
        }

        /// <summary>
        /// Event's away team.
        /// <para /> Get Only
        /// </summary>
        public string AwayTeam
        {
            get { return awayTeam; }
        }

        /// <summary>
        /// Event's variable separator.
        /// <para/>
        /// Get Only
        /// </summary>
        public string SeparatorIn
        {
            get
            {
                if (score != null)
                {
                    // Once a score has been assigned, its Result replaces the separator between
                    // the team names.
                    return score.Result;
                }
                else
                {
                    return separator;
                }
            }
        }

        /// <summary>
        /// Get or Set the event status string.
        /// </summary>
        public string StatusText
        {
            get
            {
                return statusText;
            }
            set
            {
                if (statusText != value)
                {
                    statusText = value;
                    OnPropertyChanged("StatusText");
                }
            }
        }

        /// <summary>
        /// Get or Set the event status integer.
        /// </summary>
        public int StatusInt
        {
            get
            {
                return statusInt;
            }
            set
            {
                if (statusInt != value)
                {
                    statusInt = value;
                    OnPropertyChanged("StatusInt");
                }
            }
        }

        /// <summary>
        /// Indicates if the event is in play or not.
        /// </summary>
        public bool IsInPlay
        {
            get
            {
                return isInPlay;
            }
            set
            {
                if (isInPlay != value)
                {
                    isInPlay = value;
                    OnPropertyChanged("IsInPlay");
                }
            }
        }

        /// <summary>
        /// Event's title window.
        /// </summary>
        public string MarketTitle
        {
            // Shows the name followed by the competition name in brackets, or by the venue when
            // the competition name is empty.
            get { return string.Format("{0} ({1})", name, !string.IsNullOrEmpty(competitionName) ? competitionName : venue); }
        }

        /// <summary>
        /// Event's score.
        /// </summary>
        public Score Score
        {
            get { return score; }
            set
            {
                // The value must be non-null, because its PropertyChanged is subscribed right
                // away. Each new score gets its own subscription.
                if (score != value)
                {
                    score = value;
                    // This subscription lets changes inside the score object refresh SeparatorIn,
                    // through ScoreChanged.
                    score.PropertyChanged += ScoreChanged;
                    OnPropertyChanged("Score");
                    OnPropertyChanged("SeparatorIn");
                }
            }
        }

        /// <summary>
        /// Raises only SeparatorIn, because that is the single property of this class that reads
        /// from the score.
        /// </summary>
        private void ScoreChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("SeparatorIn");
        }


        #endregion

        /// <summary>
        /// Get event's market collections.
        /// </summary>
        public ObservableCollection<Market> Markets
        {
            get { return this.markets; }
        }
        #endregion

        /// <summary>
        /// Add a market in the collection, handling the market's events.
        /// </summary>
        /// <param name="m">A Market object</param>
        public void AddMarket(Market m)
        {
            // The market is added to the collection before it is subscribed. When its first
            // notification arrives, the aggregation loops already include it.
            this.markets.Add(m);
            m.PropertyChanged += MarketChanged;
        }

        /// <summary>
        /// Each branch recomputes one event-level value over all markets, not only the sender, and
        /// writes it through the public setter. Those setters skip unchanged values, so repeated
        /// notifications stay quiet.
        /// </summary>
        private void MarketChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName.Equals("Profit"))
            {
                // Adds up the profit of every market. For example, markets at 12.5 and -3.0 give
                // an event profit of 9.5.
                double profit = 0.0;
                foreach (Market market in markets)
                {
                    profit += market.Profit;
                }
                Profit = profit;
            }
            else if (e.PropertyName.Equals("TotalMatched"))
            {
                double totalMatched = 0.0;
                foreach (Market market in markets)
                {
                    totalMatched += market.TotalMatched;
                }
                TotalMatched = totalMatched;
            }
            else if (e.PropertyName.Equals("HasCashOut"))
            {
                // True as soon as any market offers cash out. The loop breaks at the first match.
                bool hascashout = false;
                foreach (Market market in markets)
                {
                    if (market.HasCashOut)
                    {
                        hascashout = true;
                        break;
                    }
                }
                HasCashOut = hascashout;
            }
            else if (e.PropertyName.Equals("IsBetDelay"))
            {
                // The result is true if the sending market or any other market is in bet delay.
                // Setting IsBetDelay to true arms the countdown timer.
                bool isbetdelay = ((Market)sender).IsBetDelay;
                foreach (Market market in markets)
                {
                    if (market.IsBetDelay)
                    {
                        isbetdelay = true;
                        break;
                    }
                }
                IsBetDelay = isbetdelay;
            }
            else if (e.PropertyName.Equals("BetDelayEnd"))
            {
                DateTime betdelay = ((Market)sender).BetDelayEnd;
                foreach (Market market in markets)
                {
                    if (market.BetDelayEnd > betdelay)
                    {
                        betdelay = market.BetDelayEnd;
                        break;
                    }
                }
                BetDelayEnd = betdelay;
            }
            else if (e.PropertyName.Equals("BetDelayMax"))
            {
                int betdelay = ((Market)sender).BetDelayMax;
                foreach (Market market in markets)
                {
                    if (market.BetDelayMax > betdelay)
                    {
                        betdelay = market.BetDelayMax;
                        break;
                    }
                }
                BetDelayMax = betdelay;
            }
            else if (e.PropertyName.Equals("HasVideo"))
            {
                // Any market with video makes the event report video. The HasVideo setter also
                // refreshes HasLiveInfo.
                bool hasVideo = false;
                foreach (Market market in markets)
                {
                    if (market.HasVideo)
                    {
                        hasVideo = true;
                        break;
                    }
                }
                HasVideo = hasVideo;
            }
            else if (e.PropertyName.Equals("HasData"))
            {
                bool hasData = false;
                foreach (Market market in markets)
                {
                    if (market.HasData)
                    {
                        hasData = true;
                        break;
                    }
                }
                HasData = hasData;
            }
            else if (e.PropertyName.Equals("Score"))
            {
                // Takes the score of the first market in collection order that has one. If no
                // market has a score, the event's Score is left as it was, but HasScore is still
                // re-raised.
                if (markets.Any(l => l.Score != null))
                {
                    this.Score = markets.FirstOrDefault(l => l.Score != null).Score;
                }
                OnPropertyChanged("HasScore");
            }
            else if (e.PropertyName.Equals("Score") ||
                e.PropertyName.Equals("HorseLiveMax"))
            {

                OnPropertyChanged("HasScore");
                return;
            }
            else if (e.PropertyName.Equals("PingText"))
            {
                // The sender's ping text is copied as it is, so the last market to report decides
                // the event's ping text.
                PingText = ((Market)sender).PingText;
            }
            else if (e.PropertyName.Equals("State"))
            {
                // Status comes from the first in-play market. If none is in play, it comes from
                // the first suspended market, and otherwise from the first market. An empty
                // collection leaves status unchanged.
                if (markets.Count > 0)
                {
                    var lMarket = markets.FirstOrDefault(l => l.State == MarketStatus.INPLAY);
                    if (lMarket != null)
                    {
                        StatusText = lMarket.StatusText;
                        StatusInt = lMarket.StatusInt;
                    }
                    else
                    {
                        lMarket = markets.FirstOrDefault(l => l.State == MarketStatus.SUSPENDED);
                        if (lMarket != null)
                        {
                            StatusText = lMarket.StatusText;
                            StatusInt = lMarket.StatusInt;
                        }
                        else
                        {
                            lMarket = markets.FirstOrDefault();
                            if (lMarket != null)
                            {
                                StatusText = lMarket.StatusText;
                                StatusInt = lMarket.StatusInt;
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals("IsInPlay"))
            {
                if (markets.Count > 0)
                {
                    // In play when at least one market is in play. With no markets, the guard
                    // leaves the flag as it was.
                    IsInPlay = markets.Count(l => l.IsInPlay) > 0;
                }
            }
        }

        #region Acess and Change Variables (Get and Set)

        /// <summary>
        /// Event's has cash out.
        /// </summary>
        public bool HasCashOut
        {
            get
            {
                return hasCashOut;
            }
            set
            {
                // Like Profit, this setter re-raises every cash-out colour and the button image,
                // because each of those getters tests hasCashOut.
                if (hasCashOut == value) return;
                hasCashOut = value;
                OnPropertyChanged("HasCashOut");
                OnPropertyChanged("CashOutValueBorderColor");
                OnPropertyChanged("CashOutValueBackgroundColor");
                OnPropertyChanged("CashOutValueForegroundColor");
                OnPropertyChanged("CashOutButtonBorderColor");
                OnPropertyChanged("CashOutButtonBackgroundColor");
                OnPropertyChanged("CashOutButtonImage");
            }
        }


        /// <summary>
        /// Has the neutral grey border unless at least one market holds bets. After that the colour
        /// follows the sign of the unrounded profit, and an exact zero gets its own colour.
        /// </summary>
        public string CashOutValueBorderColor
        {
            get
            {
                if (markets.Count(l => l.Bets.Count() > 0) != 0)
                {
                    if (profit > 0)
                    {
                        return "#22893C";
                    }
                    else if (profit < 0)
                    {
                        return "#C41424";
                    }
                    else
                    {
                        return "#1D2F65";
                    }
                }
                else
                {
                    return "#626366";
                }
            }
        }

        /// <summary>
        /// A market with bets but no cash out available gets a white background. Only when cash out
        /// is available does the background follow the profit sign.
        /// </summary>
        public string CashOutValueBackgroundColor
        {
            get
            {
                if (markets.Count(l => l.Bets.Count() > 0) != 0)
                {
                    if (!hasCashOut)
                    {
                        return "White";
                    }
                    else
                    {
                        if (profit > 0)
                        {
                            return "#69BD45";
                        }
                        else if (profit < 0)
                        {
                            return "#ED1B2E";
                        }
                        else
                        {
                            return "#243875";
                        }
                    }
                }
                else
                {
                    return "#808284";
                }
            }
        }

        /// <summary>
        /// Mirrors the background: without cash out the text carries the profit colour, and with
        /// cash out the text turns white on the coloured background.
        /// </summary>
        public string CashOutValueForegroundColor
        {
            get
            {
                if (markets.Count(l => l.Bets.Count() > 0) != 0)
                {
                    if (!hasCashOut)
                    {
                        if (profit > 0)
                        {
                            return "#69BD45";
                        }
                        else if (profit < 0)
                        {
                            return "#ED1B2E";
                        }
                        else
                        {
                            return "#243875";
                        }
                    }
                    else
                    {
                        return "White";
                    }
                }
                else
                {
                    return "White";
                }
            }
        }


        /// <summary>
        /// The button border is highlighted only when some market has bets and cash out is
        /// available. Every other case gets the same grey.
        /// </summary>
        public string CashOutButtonBorderColor
        {
            get
            {
                if (markets.Count(l => l.Bets.Count() > 0) != 0)
                {
                    if (hasCashOut)
                    {
                        return "#1D2F65";
                    }
                    else
                    {
                        return "#626366";
                    }
                }
                else
                {
                    return "#626366";
                }
            }
        }

        /// <summary>
        /// Follows the same two conditions as the border: some market with bets and cash out
        /// available.
        /// </summary>
        public string CashOutButtonBackgroundColor
        {
            get
            {
                if (markets.Count(l => l.Bets.Count() > 0) != 0)
                {
                    if (hasCashOut)
                    {
                        return "#243875";
                    }
                    else
                    {
                        return "#808284";
                    }
                }
                else
                {
                    return "#808284";
                }
            }
        }

        public string CashOutButtonImage
        {
            get
            {
                // Counts markets with no bets. The first image is used only when no market lacks
                // bets and cash out is available. With an empty collection the count is 0, so
                // hasCashOut alone decides.
                if (markets.Count(l => l.Bets.Count() == 0) == 0 && hasCashOut)
                {
                    return "../Resources/exagn.png";
                }
                else
                {
                    return "../Resources/check.png";
                }
            }
        }

        public bool AddStake
        {
            get
            {
                return addStake;
            }
            set
            {
                // AddStake and EditStake exclude each other. Setting one clears the other field
                // directly, so both names are raised to refresh the view.
                if (addStake == value) return;
                addStake = value;
                editStake = false;
                OnPropertyChanged("AddStake");
                OnPropertyChanged("EditStake");
            }
        }

        public bool EditStake
        {
            get
            {
                return editStake;
            }
            set
            {
                // The field is set directly, without going through AddStake's setter, which would
                // clear this flag again.
                if (editStake == value) return;
                editStake = value;
                addStake = false;
                OnPropertyChanged("AddStake");
                OnPropertyChanged("EditStake");
            }
        }

        public bool IsBetDelay
        {
            get
            {
                return isBetDelay;
            }
            set
            {
                if (isBetDelay == value) return;
                isBetDelay = value;
                OnPropertyChanged("IsBetDelay");
                // Arms a one-shot tick 50 ms later on every change, both on and off. When the flag
                // turns off, the callback sees isBetDelay false and stops the timer.
                betDelayTimer.Change(50, Timeout.Infinite);
            }
        }

        public DateTime BetDelayEnd
        {
            get
            {
                return betDelayEnd;
            }
            set
            {
                if (betDelayEnd == value) return;
                betDelayEnd = value;
                OnPropertyChanged("BetDelayEnd");
            }
        }

        public string BetDelayText
        {
            get
            {
                return betDelayText;
            }
            set
            {
                if (betDelayText == value) return;
                betDelayText = value;
                OnPropertyChanged("BetDelayText");
            }
        }

        public int BetDelayMax
        {
            get
            {
                return betDelayMax;
            }
            set
            {
                if (betDelayMax == value) return;
                betDelayMax = value;
                OnPropertyChanged("BetDelayMax");
            }
        }

        public int BetDelayValue
        {
            get
            {
                return betDelayValue;
            }
            set
            {
                if (betDelayValue == value) return;
                betDelayValue = value;
                OnPropertyChanged("BetDelayValue");
            }
        }

        public int NumberWinners
        {
            get
            {
                // Returns 1 if any market has exactly one winner, and 2 in every other case,
                // including when there are no markets.
                return markets.Count(l => l.NumberWinners == 1) > 0 ? 1 : 2;
            }
        }

        /// <summary>
        /// Updates the bet delay countdown until the delay ends.
        /// </summary>
        private void betDelayCallback(object state)
        {
            // The remaining time is measured against the local clock, DateTime.Now. BetDelayEnd
            // must be set in the same local time.
            TimeSpan lTime = betDelayEnd.Subtract(DateTime.Now);
            if (lTime.TotalMilliseconds > 0 && isBetDelay)
            {
                // Shows progress as elapsed milliseconds. For example, a max of 5000 with 3200 ms
                // remaining gives 1800, and the text "3.200 seg".
                BetDelayValue = betDelayMax - (int)lTime.TotalMilliseconds;

                this.BetDelayText = string.Format("{0}.{1} seg", lTime.Seconds.ToString(), lTime.Milliseconds.ToString("000"));
                // Re-arms the timer with zero delay, so the countdown keeps redrawing as fast as
                // the thread pool runs it until the end time passes.
                betDelayTimer.Change(0, Timeout.Infinite);
            }
            else
            {
                // This setter call re-arms the timer for 50 ms when the flag changes. The next
                // line runs afterwards and cancels that tick, which leaves the timer idle.
                IsBetDelay = false;
                betDelayTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public bool HasVideo
        {
            get
            {
                return hasVideo;
            }
            set
            {
                if (hasVideo == value) return;
                hasVideo = value;
                OnPropertyChanged("HasVideo");
                OnPropertyChanged("HasLiveInfo");
            }
        }

        public bool HasData
        {
            get
            {
                return hasData;
            }
            set
            {
                if (hasData == value) return;
                hasData = value;
                OnPropertyChanged("HasData");
                OnPropertyChanged("HasLiveInfo");
            }
        }

        public bool HasLiveInfo
        {
            get
            {
                // HasVideo and HasData both raise HasLiveInfo, because it depends on them.
                return HasVideo || HasData;
            }
        }

        public bool HasScore
        {
            get
            {
                // True if any market has a score or reports a HorseLiveMax above zero.
                // MarketChanged raises HasScore when a Score change arrives.
                if (markets.Count(l => l.Score != null) > 0) return true;
                return markets.Count(l => l.HorseLiveMax > 0) > 0;
            }
        }

        public bool IsTickOfSetActive
        {
            get
            {
                return isTickOfSetActive;
            }
            set
            {
                if (isTickOfSetActive != value)
                {
                    isTickOfSetActive = value;
                    OnPropertyChanged("IsTickOfSetActive");
                }
            }
        }

        public bool IsStopLossActive
        {
            get
            {
                return isStopLossActive;
            }
            set
            {
                if (isStopLossActive != value)
                {
                    isStopLossActive = value;
                    OnPropertyChanged("IsStopLossActive");
                }
            }
        }

        public Market GetFirstMarket
        {
            // Returns the first market in the order they were added, or null when there are none.
            get { return markets.FirstOrDefault(); }
        }

        public string PingText
        {
            get { return pingText; }
            set
            {
                // An unchanged ping text returns early and raises nothing.
                if (pingText == value) return;
                pingText = value;
                OnPropertyChanged("PingText");
            }
        }

        public APIStatus.BetfairStatus BetfairStatus
        {
            get { return betfairStatus; }
        }

        public string RaceStatus
        {
            get
            {
                return raceStatus;
            }
            set
            {
                if (raceStatus == value) return;
                raceStatus = value;
                OnPropertyChanged("RaceStatus");
            }
        }

        public int CashOutBuffer
        {
            get
            {
                return cashOutBuffer;
            }
            set
            {
                if (cashOutBuffer == value) return;
                cashOutBuffer = value;
                OnPropertyChanged("CashOutBuffer");
            }
        }

        public bool IsPersistenceEnable
        {
            // Set to false in the constructor. No setter exists, so the value stays false.
            get { return persistenceEnable; }
        }

        public bool IsBspMarket
        {
            // Also fixed at false by the constructor.
            get { return bspMarket; }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Assigned only in the constructor. The Markets property returns this same collection.
        /// </summary>
        private ObservableCollection<Market> markets;

        #endregion

        public List<Selection> Selections
        {
            get { return selections; }
        }

        public MarketDescription Description
        {
            get { return description; }
        }

        public int BetDelay
        {
            get { return betDelay; }
            // A plain field with no change notification. Bound views do not refresh when it is
            // set.
            set { betDelay = value; }
        }
    }
}
