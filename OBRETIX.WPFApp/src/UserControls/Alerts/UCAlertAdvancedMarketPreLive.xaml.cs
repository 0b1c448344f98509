/*
 * Edits the pre-live market condition: the market and one of its selections, the matched volume,
 * and a signal and an odd for that selection, all in the pre-live fields and, unlike the live
 * editor, with no minutes.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedMarketPreLive.xaml: the pre-live market condition.
    /// </summary>
    public partial class UCAlertAdvancedMarketPreLive : MarketConditionEditor
    {
        public UCAlertAdvancedMarketPreLive(Factory wtFactory, string eventTypeId, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, eventTypeId, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedMarketPreLive(Factory wtFactory, string eventTypeId, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, eventTypeId, condition, ucAlertAdvanced, Conditions.MarketPreLive)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.matchedTextBox.Text = condition.MatchedVolumePreLive.ToString();
                this.cmbSignal.SelectedIndex = condition.SignalOddSelectionPreLiveIndex;
                this.oddTextBox.Text = condition.OddSelectionPreLive.ToString();
            }
            // Starts loading the market list, which completes after the constructor returns; an
            // edited condition's market name and selection index are then reapplied.
            PopulateMarkets(this.cmbMarkets, this.cmbSelections, condition == null ? null : condition.MarketType, condition == null ? -1 : condition.SelectionPreLiveIndex);
        }

        protected override void Fill(Condition condition)
        {
            // The market is stored by its Name, the key PopulateMarkets matches on when editing;
            // with no market chosen this line throws and the save is logged.
            condition.MarketType = ((EventType)this.cmbMarkets.SelectedItem).Name;
            condition.MatchedVolumePreLive = ToDouble(this.matchedTextBox.Text);
            condition.SelectionPreLiveIndex = this.cmbSelections.SelectedIndex;
            condition.SignalOddSelectionPreLiveIndex = this.cmbSignal.SelectedIndex;
            condition.OddSelectionPreLive = ToDouble(this.oddTextBox.Text);
        }
    }
}
