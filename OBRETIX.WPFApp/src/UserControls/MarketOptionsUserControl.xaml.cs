/*
 * Shows the saved betting and cash-out options on the settings page: the constructor alone copies
 * each value from UserOptions or its Options into a check box or text box, and nothing here writes
 * back, so edits stay in the controls until save reads them.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using OBRETIX.Core;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for MarketOptionsUserControl.xaml: the betting and cash-out options that
    /// SettingsWindow's save reads back.
    /// </summary>
    public partial class MarketOptionsUserControl : UserControl
    {
        private Factory wtFactory;

        public MarketOptionsUserControl(Factory wtFactory)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;

                this.confirmationBetCheckBox.IsChecked = this.wtFactory.UserOptions.Options.HasConfirmationBet;
                this.hasMouseRightButtonBetting.IsChecked = this.wtFactory.UserOptions.Options.HasMouseRightButtonBetting;
                // This option makes each ladder follow its mid price as the price moves.
                this.autoCenterLaddersCheckBox.IsChecked = this.wtFactory.UserOptions.Options.HasAutoCenterLadders;
                // This option sets each ladder grid's Tag, which makes the Odd cells show the
                // volume just matched.
                this.alertMatchedCheckBox.IsChecked = this.wtFactory.UserOptions.Options.HasLadderAlertMatches;
                this.cashoutUnmatchedBets.IsChecked = this.wtFactory.UserOptions.CashOutUnmatchedBets;
                // Save stores the inverse of this box in NotProtectCashOut.
                this.protectCashOutCheckBox.IsChecked = !this.wtFactory.UserOptions.NotProtectCashOut;
                this.cashOutBufferTxt.Text = this.wtFactory.UserOptions.CashOutBuffer.ToString();
                this.profitLossPercentageChk.IsChecked = this.wtFactory.UserOptions.HasProfitLossPercentage;
                // Save parses it with the invariant culture.
                this.stakeTextBox.Text = this.wtFactory.UserOptions.PercentageStake.ToString(CultureInfo.InvariantCulture);
                this.showLadderValueHedge.IsChecked = this.wtFactory.UserOptions.ShowHedge;
                this.hideCrossMatched.IsChecked = this.wtFactory.UserOptions.HideCrossMatched;
                // The box is ticked when IsHideAlertBets is true, so a ticked box means the alerts
                // are hidden.
                this.alertBets.IsChecked = this.wtFactory.UserOptions.IsHideAlertBets;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
