/*
 * Code-behind for an alert panel that fills a sports list box from the factory's event types and
 * keeps its filter controls consistent with one another. Changing the sport, market, selection or
 * competition list unchecks all four filter check boxes, and sport and market changes also empty
 * the lists that depend on them. The four filter check boxes form a one-of group, as do the new,
 * edit and delete rule toggles: checking one unchecks the rest. The minimum and maximum odds boxes
 * accept either comma or dot decimals and are rewritten through Tool helpers by two buttons each,
 * while a slider picks a label from Util.MatchedRangeValues. Every handler catches its own
 * exceptions and logs them through the factory's logger, tagged with the type and method name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.WPFApp.Util;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for AlertsUserControl.xaml.
    /// Represents the alert panel.
    /// </summary>
    public partial class AlertsUserControl : UserControl
    {
        /// <summary>
        /// Factory passed in at construction; its EventTypes feed the sports list, its Logger
        /// receives every caught exception, and it also serves as the DataContext.
        /// </summary>
        private Factory wtFactory;

        public AlertsUserControl(Factory wtFactory)
        {
            try
            {
                InitializeComponent();

                this.wtFactory = wtFactory;

                // With the factory as DataContext, bindings declared in the XAML resolve against
                // its properties.
                this.DataContext = this.wtFactory;

                // Populate the list box of sports.
                foreach (EventType eventType in this.wtFactory.EventTypes)
                {
                    // Each item holds only the event type's Name, so later code maps back to the
                    // event type by comparing this text with Name, and the first event type with a
                    // matching name wins.
                    var item = new ListBoxItem();
                    item.Content = eventType.Name;
                    this.sportListBox.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Inside the constructor wtFactory names the parameter, not the field, so logging
                // still works if InitializeComponent throws before the field is assigned; the tag
                // is the declaring type's full name, a space and the method name, e.g.
                // "OBRETIX.WPFApp.UserControls.AlertsUserControl .ctor".
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// A new sport invalidates choices made under the previous one, so all four filter check
        /// boxes are unchecked and the market and competition lists are emptied; the selection list
        /// is not touched here.
        /// </summary>
        private async void sportListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.sportCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;

                this.marketListBox.Items.Clear();
                this.competitionListBox.Items.Clear();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// A new market unchecks the four filters and empties the selection list, then, if a sport
        /// is selected, looks up that sport's event type by matching the selected item's text
        /// against Name.
        /// </summary>
        private async void marketListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.sportCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;

                this.selectionListBox.Items.Clear();

                if (sportListBox.SelectedItem != null)
                {
                    string eventTypeId = wtFactory.EventTypes.FirstOrDefault(l => l.Name == ((ListBoxItem)sportListBox.SelectedItem).Content.ToString()).Id;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Checking one filter unchecks the other three, so at most one of sport, market, selection
        /// and competition stays checked; setting IsChecked to false does not raise Checked, so
        /// these handlers do not re-enter one another.
        /// </summary>
        private void sportCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Same exclusion as sportCheckBox_Checked, seen from the market filter.
        /// </summary>
        private void marketCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.sportCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Maps the slider position to one entry of Util.MatchedRangeValues and shows that entry's
        /// text in sValueMaxTextBlock.
        /// </summary>
        private void slValueMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Convert.ToInt32 rounds half to even, so a value of 2.5 reads element 2 and 3.5
                // reads element 4; a position past the end makes ElementAt throw, which the catch
                // logs while the text keeps its old value.
                int indexSlider = (Convert.ToInt32(this.slValueMax.Value));

                // ValueChanged can fire while InitializeComponent is still applying the slider's
                // initial value, before this text block field is assigned; the null check skips
                // that early call.
                if (this.sValueMaxTextBlock != null)
                {
                    this.sValueMaxTextBlock.Text = Util.Util.MatchedRangeValues.ElementAt(indexSlider).ToString() ?? "";
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Selection filter side of the four-way exclusion between filter check boxes.
        /// </summary>
        private void selectionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.sportCheckBox.IsChecked = false;
                this.marketCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Choosing a selection unchecks all four filter check boxes, like the other list handlers.
        /// </summary>
        private void selectionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.sportCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Normalises the minimum odds text when focus leaves: commas become dots before parsing
        /// with the invariant culture, so "1,5" and "1.5" both give 1.5, which is written back
        /// using the current culture's format and may reappear as "1,5". Unparsable text stays as
        /// typed, and a comma meant as a thousands separator is read as a decimal point, e.g.
        /// "1,000" becomes 1.
        /// </summary>
        private void oddMinTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = value.ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Parses the minimum odds the same way as oddMinTextBox_LostFocus, passes the number
        /// through Tool.GetRealOdd and then Tool.GetOdd with 1, and writes the result back;
        /// unparsable text leaves the box untouched.
        /// </summary>
        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = Tool.GetOdd(Tool.GetRealOdd(value), 1).ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Counterpart of oddUp_MouseLeftButtonDown that passes -1 to Tool.GetOdd instead of 1.
        /// </summary>
        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = Tool.GetOdd(Tool.GetRealOdd(value), -1).ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same normalisation as oddMinTextBox_LostFocus, applied to the maximum odds box.
        /// </summary>
        private void oddMaxTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = value.ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Maximum odds version of oddUp_MouseLeftButtonDown, passing 1 to Tool.GetOdd.
        /// </summary>
        private void oddUpMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = Tool.GetOdd(Tool.GetRealOdd(value), 1).ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Maximum odds version of oddDown_MouseLeftButtonDown, passing -1 to Tool.GetOdd.
        /// </summary>
        private void oddDownMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = Tool.GetOdd(Tool.GetRealOdd(value), -1).ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        private void rulesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int count = ((DataGrid)sender).SelectedCells.Count;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// The new, edit and delete rule toggles exclude one another: checking any one unchecks the
        /// other two.
        /// </summary>
        private void newRule_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.editRule.IsChecked = false;
                this.deleteRule.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        private void editRule_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.newRule.IsChecked = false;
                this.deleteRule.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        private void deleteRule_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.editRule.IsChecked = false;
                this.newRule.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Competition filter side of the four-way exclusion between filter check boxes.
        /// </summary>
        private void competitionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.sportCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Choosing a competition unchecks all four filter check boxes, like the other list
        /// handlers.
        /// </summary>
        private void competitionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.marketCheckBox.IsChecked = false;
                this.sportCheckBox.IsChecked = false;
                this.selectionCheckBox.IsChecked = false;
                this.competitionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
