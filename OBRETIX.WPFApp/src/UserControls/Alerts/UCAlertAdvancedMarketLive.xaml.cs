/*
 * Edits the live market condition: the match minutes, the market and one of its selections, the
 * matched volume, and a signal and an odd for that selection. Combo boxes are saved as indices,
 * the market by name, and the two amounts are parsed from text.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedMarketLive.xaml: the live market condition.
    /// </summary>
    public partial class UCAlertAdvancedMarketLive : MarketConditionEditor
    {
        public UCAlertAdvancedMarketLive(Factory wtFactory, string eventTypeId, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, eventTypeId, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedMarketLive(Factory wtFactory, string eventTypeId, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, eventTypeId, condition, ucAlertAdvanced, Conditions.MarketLive)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbMinutesMarketLive.SelectedIndex = condition.MinutesMarketLiveIndex;
                this.matchedTextBox.Text = condition.MatchedVolumeLive.ToString();
                this.cmbSignal.SelectedIndex = condition.SignalOddSelectionLiveIndex;
                this.oddTextBox.Text = condition.OddSelectionLive.ToString();
            }
            // Runs after InitializeComponent, which builds the combo boxes; the market list
            // arrives after this constructor returns. A new condition passes no market name and
            // index -1.
            PopulateMarkets(this.cmbMarkets, this.cmbSelections, condition == null ? null : condition.MarketType, condition == null ? -1 : condition.SelectionLiveIndex);
        }

        protected override void Fill(Condition condition)
        {
            condition.MinutesMarketLiveIndex = this.cmbMinutesMarketLive.SelectedIndex;
            // A market must be chosen: with none, or before the list has arrived, reading Name
            // throws and save_MouseLeftButtonDown logs it.
            condition.MarketType = ((EventType)this.cmbMarkets.SelectedItem).Name;
            condition.MatchedVolumeLive = ToDouble(this.matchedTextBox.Text);
            condition.SelectionLiveIndex = this.cmbSelections.SelectedIndex;
            condition.SignalOddSelectionLiveIndex = this.cmbSignal.SelectedIndex;
            condition.OddSelectionLive = ToDouble(this.oddTextBox.Text);
        }
    }
}
