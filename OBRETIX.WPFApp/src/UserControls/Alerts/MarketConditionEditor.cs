/*
 * Loads a sport's market types into one combo box and, when a market is chosen, that market's
 * selections into another, for the pre-live and live market editors. PopulateMarkets stores both
 * combo boxes and a selection index, fills the market list and picks a market by name;
 * cmbMarkets_SelectionChanged uses those stored fields to load and select a selection. Both
 * methods are async void, so a failure is logged rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// What the pre-live and live market editors share: the sport's market types, and the chosen
    /// market's selections.
    /// </summary>
    public class MarketConditionEditor : ConditionEditor
    {
        private readonly string eventTypeId;
        private ComboBox cmbMarkets;
        private ComboBox cmbSelections;
        /// <summary>
        /// Reapplied after every market change: -1 for a new condition leaves no selection chosen,
        /// and an edited condition's index is reused even if another market is picked.
        /// </summary>
        private int selectionIndex;

        protected MarketConditionEditor(Factory wtFactory, string eventTypeId, Condition condition, UCAlertAdvanced ucAlertAdvanced, Conditions conditionsType)
            : base(wtFactory, condition, ucAlertAdvanced, conditionsType)
        {
            this.eventTypeId = eventTypeId;
        }

        /// <summary>
        /// Fills the market list; an edited condition's market (kept by name) and selection are
        /// selected again.
        /// </summary>
        protected async void PopulateMarkets(ComboBox cmbMarkets, ComboBox cmbSelections, string marketName, int selectionIndex)
        {
            try
            {
                // These fields are set before the first await, so they are in place by the time
                // the market list arrives and a selection change is handled.
                this.cmbMarkets = cmbMarkets;
                this.cmbSelections = cmbSelections;
                this.selectionIndex = selectionIndex;
                List<EventType> markets = await this.WtFactory.GetMarketTypes(this.eventTypeId);
                cmbMarkets.ItemsSource = markets;
                // The market is matched by Name, the value Fill stores in MarketType; with no
                // match SelectedItem is null and no market is selected.
                cmbMarkets.SelectedItem = markets.FirstOrDefault(l => l.Name == marketName);
            }
            catch (Exception ex)
            {
                this.WtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        protected async void cmbMarkets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                EventType market = (EventType)this.cmbMarkets.SelectedItem;
                if (market != null)
                {
                    this.cmbSelections.ItemsSource = await this.WtFactory.GetMarketTypeSelections(this.eventTypeId, market.MarketType);
                    // With -1 no selection is chosen.
                    this.cmbSelections.SelectedIndex = this.selectionIndex;
                }
            }
            catch (Exception ex)
            {
                this.WtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
