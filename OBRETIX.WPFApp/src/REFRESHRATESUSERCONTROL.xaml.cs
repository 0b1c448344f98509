/*
 * Edits refresh rates taken from the factory's UserOptions. The constructor copies eight option
 * values into text boxes as text. On lost focus, each box is clamped to a whole number of at least
 * 200. Up and down images step the box held in their Tag by one, and never go below 200. Every
 * handler logs exceptions through the factory's Logger, naming the class and method.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OBRETIX.Core;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for RefreshRatesUserControl.xaml
    /// </summary>
    public partial class RefreshRatesUserControl : UserControl
    {
        /// <summary>
        /// This is set once in the constructor, and every handler uses it to reach the Logger.
        /// </summary>
        OBRETIX.Core.Factory wtFactory = null;

        public RefreshRatesUserControl(OBRETIX.Core.Factory wtFactory)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;
                // XAML bindings resolve against the factory, while the text boxes below are filled
                // by hand.
                this.DataContext = this.wtFactory;
                alertsTextBox.Text = this.wtFactory.UserOptions.AlertsRate.ToString();
                refreshBalanceTextBox.Text = this.wtFactory.UserOptions.RefreshBalance.ToString();
                marketDetailsTextBox.Text = this.wtFactory.UserOptions.MarketDetails.ToString();
                marketInfoTextBox.Text = this.wtFactory.UserOptions.MarketInfo.ToString();
                liveScoresTextBox.Text = this.wtFactory.UserOptions.Livescores.ToString();
                matchedBetsTextBox.Text = this.wtFactory.UserOptions.MatchedBets.ToString();
                profitTextBox.Text = this.wtFactory.UserOptions.ProfitLoss.ToString();
                fullMarketText.Text = this.wtFactory.UserOptions.FullMarket.ToString();
            }
            catch (Exception ex)
            {
                // The log name is the declaring type's full name plus the method name. For the
                // constructor, this is "OBRETIX.WPFApp.RefreshRatesUserControl .ctor".
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                int value = 0;
                if (sender != null && sender is TextBox)
                {
                    var textBox = (TextBox)sender;
                    // Non-numeric text and values below 200 become "200". Valid text is rewritten
                    // in canonical form. For example, "150" becomes "200", "abc" becomes "200",
                    // and "0350" becomes "350".
                    if (Int32.TryParse(textBox.Text.ToString(), out value) && value >= 200)
                    {
                        textBox.Text = value.ToString();
                    }
                    else
                    {
                        textBox.Text = "200";
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int value = 0;
                if (sender != null && sender is Image)
                {
                    // The image's Tag must hold the TextBox it steps. Any other Tag makes the cast
                    // throw, and the catch logs the exception.
                    var textBox = (TextBox)((Image)sender).Tag;
                    // For example, 200 becomes 201. Invalid text resets to "200" and is not
                    // incremented.
                    if (Int32.TryParse(textBox.Text.ToString(), out value) && value >= 200)
                    {
                        value++;
                        textBox.Text = value.ToString();
                    }
                    else
                    {
                        textBox.Text = "200";
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Down_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int value = 0;
                if (sender != null && sender is Image)
                {
                    var textBox = (TextBox)((Image)sender).Tag;
                    // The strict > keeps the floor at 200. For example, 201 becomes 200, and 200
                    // stays at 200.
                    if (Int32.TryParse(textBox.Text.ToString(), out value) && value > 200)
                    {
                        value--;
                        textBox.Text = value.ToString();
                    }
                    else
                    {
                        textBox.Text = "200";
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
