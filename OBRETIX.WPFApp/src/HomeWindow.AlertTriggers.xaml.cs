/*
 * Event handlers for the home window's alert editor. They keep the option check boxes, minute
 * counters and panels in step, turn the form into Condition objects kept in conditionsSelected,
 * load a chosen condition back into the form, and build a Filter from the sport, the competitions
 * and conditionsSelectedFinal. Editing state is shared through editedCondition, isEditCondition
 * and conditionId: selecting a condition in the list sets the first two, and edit_Click then
 * either updates that object in place or appends a new one. Every method wraps its body in
 * try/catch and hands the exception to wtFactory.Logger under the reflected type and method name.
 * A failure therefore stops at the failing step, keeps whatever changes came before it, and is
 * never rethrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using OBRETIX.Core.TO;
using OBRETIX.WPFApp.UserControls;
using Condition = OBRETIX.Core.TO.Alerts.Condition;

namespace OBRETIX.WPFApp
{
    public partial class HomeWindow : WT.Util.BaseWindow, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Save the current alert already configured.
        /// The values come from controls on the top of the window.
        /// </summary>
        /// <returns></returns>
        private Filter SaveAlert()
        {
            // Returns null when building the filter throws, so callers must handle null. The
            // matched range from 0 to double.MaxValue sets no matched-amount limit on the filter.
            // If no sport row is selected, the sport of editedFilter is used.
            try
            {
                // The filter gets this fixed range no matter what the matched-amount controls on
                // the window show.
                var valorMinMatched =   new MatchedRange(0, double.MaxValue);

                // The competitions list is a snapshot of the grid's selection at call time. Cast
                // throws if any selected row is not an EventType, and the catch below then returns
                // null. The conditions come from conditionsSelectedFinal, not from
                // conditionsSelected, which edit_Click fills. Changes to conditionsSelected only
                // reach the filter once they have been copied into conditionsSelectedFinal.
                var filter = new Filter(alertNameTextBlock.Text, sportsFilterDataGrid.SelectedItem == null ? editedFilter.EventType : (EventType)sportsFilterDataGrid.SelectedItem, 
                    competitionsAlertDataGrid.SelectedItems.Cast<EventType>().ToList(),"Conditions", 0, 
                    1, 2, OddsVisibility.ODDS_VISIBLE, valorMinMatched, MarketVisibility.ALL,false, false, true, false)
                {
                    IsEditable = true,
                    Conditions = conditionsSelectedFinal
                };

                return filter;
            }
            catch (Exception ex)
            {
                // The log key joins the declaring type's full name and the method name with a
                // space. Every handler below uses the same call, so logged failures can be traced
                // to a handler.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
                // Returning null here is the only way a failure shows up for the caller.
                return null;
            }

        }

        /// <summary>
        /// Change the value for triggers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void winnerSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Choosing the winner trigger unchecks both selection check boxes, so they have to
                // be checked again after the trigger changes.
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void notWinnerSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Does the same as winnerSelect_Checked for the not-winner option: both selection
                // check boxes are unchecked.
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the label text checks its option as if the option itself were clicked.
                // That can also raise the option's own Checked handler, which unchecks the same
                // two boxes.
                closeMarketSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label click for the open-market option. It checks the option and unchecks both
                // selection boxes.
                openMarketSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void TextBlock_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label click for the before-start option. Checking it through code also raises
                // beforeEventStartSelect_Checked, which swaps the minutes panels.
                beforeEventStartSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        } 
        private void TextBlock_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label click for the after-start option. Checking it raises
                // afterEventStartSelect_Checked, which shows afterMinsPanel.
                afterEventStartSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        //Winner - Action

        private void TextBlock_MouseLeftButtonDown_4(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label click for the winner trigger. It checks winnerSelect and unchecks both
                // selection boxes.
                winnerSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void TextBlock_MouseLeftButtonDown_5(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Label click for the not-winner trigger. It checks notWinnerSelect and unchecks
                // both selection boxes.
                notWinnerSelect.IsChecked = true;
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        /// <summary>
        ///     show hide minutes panels depends on the checkbox selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void beforeEventStartSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only one minutes panel is visible at a time. The before-start panel holds
                // secondsEvent, the value edit_Click reads while this option is checked.
                afterMinsPanel.Visibility = Visibility.Collapsed;
                beforeMinsPanel.Visibility = Visibility.Visible;

                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void afterEventStartSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirror of the before-start handler: afterMinsPanel, with secondsEventAfter,
                // replaces the before panel.
                beforeMinsPanel.Visibility = Visibility.Collapsed;
                afterMinsPanel.Visibility = Visibility.Visible;

                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void secondsMarketUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Parses the current text and adds one, with no upper bound. Text that is not an
                // integer makes Convert.ToInt32 throw, so the catch logs it and the box is left
                // unchanged. Unlike the option handlers, only selectionCheckBox is unchecked here.
                secondsMarket.Text = (Convert.ToInt32(secondsMarket.Text) + 1).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void secondsMarketDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // Decrements but stops at zero: "3" becomes "2", and "0" stays "0". A negative
                // value typed by hand is written back unchanged, because only values above zero
                // are decremented.
                secondsMarket.Text = (Convert.ToInt32(secondsMarket.Text) > 0 ? Convert.ToInt32(secondsMarket.Text) - 1 : Convert.ToInt32(secondsMarket.Text)).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }


        private void secondsEventUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same +1 step as secondsMarket, applied to the before-start counter that
                // edit_Click stores in Minutes.
                secondsEvent.Text = (Convert.ToInt32(secondsEvent.Text) + 1).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void secondsEventDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same clamp at zero as the market counter: "1" becomes "0", and "0" stays "0".
                secondsEvent.Text = (Convert.ToInt32(secondsEvent.Text) > 0 ? Convert.ToInt32(secondsEvent.Text) - 1 : Convert.ToInt32(secondsEvent.Text)).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void secondsEventAfterUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // +1 step for the after-start counter. Non-numeric text throws and is logged, and
                // the box keeps its text.
                secondsEventAfter.Text = (Convert.ToInt32(secondsEventAfter.Text) + 1).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void secondsEventAfterDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Decrement clamped at zero for the after-start counter, the same rule as the
                // other two down buttons.
                secondsEventAfter.Text = (Convert.ToInt32(secondsEventAfter.Text) > 0 ? Convert.ToInt32(secondsEventAfter.Text) - 1 : Convert.ToInt32(secondsEventAfter.Text)).ToString();
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        /// <summary>
        /// Edits the condition selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // There are two modes. When a condition was picked from the list, isEditCondition
                // is set and the picked object is updated in place. Otherwise a new condition is
                // built, but only if the description has more than one character.
                if (isEditCondition)
                {
                    if (editedCondition != null)
                    {
                        // When the last entry of selectionListBox is selected, -1 is stored
                        // instead of its index. With four items, index 3 stores -1 and index 1
                        // stores 1. With no selection, SelectedIndex is already -1.
                        editedCondition.SelIndex = selectionListBox.SelectedIndex == selectionListBox.Items.Count - 1 ? -1 : selectionListBox.SelectedIndex;
                        // Commas are turned into dots before parsing with the invariant culture,
                        // so "1,5" and "1.5" both give 1.5. Text that cannot be parsed throws, and
                        // SelIndex, already assigned above, keeps its new value.
                        editedCondition.MinOdd = Convert.ToDouble(oddMinTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        editedCondition.MaxOdd = Convert.ToDouble(oddMaxTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        // The slider value is rounded by Convert.ToInt32 and used as a position in
                        // MatchedRangeValues. The stored amount is the element at that position,
                        // not the slider number itself. A position past the end throws.
                        editedCondition.MinMatched = Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(valueMax.Value));
                        editedCondition.IsMarketClosed = closeMarketSelect.IsChecked == true ? true : false;
                        editedCondition.IsMarketOpen = openMarketSelect.IsChecked == true ? true : false;
                        editedCondition.IsBeforeStart = beforeEventStartSelect.IsChecked == true ? true : false;
                        editedCondition.IsAfterStart = afterEventStartSelect.IsChecked == true ? true : false;
                        editedCondition.IsMarketWinner = winnerSelect.IsChecked == true ? true : false;
                        editedCondition.IsNotWinner = notWinnerSelect.IsChecked == true ? true : false;
                        editedCondition.Description = conditionDescriptionTxt.Text;

                        // SelWinnerIndex is only overwritten when a winner or not-winner trigger
                        // is checked. Otherwise the condition keeps its previous trigger
                        // selection.
                        if (winnerSelect.IsChecked == true || notWinnerSelect.IsChecked == true)
                        {
                            editedCondition.SelWinnerIndex = triggerSelectionListBox.SelectedIndex;
                        }

                        // These three checks write the same Minutes field in order: before-start,
                        // then after-start, then open-market. If several options are checked, the
                        // last matching one wins. Before-start and open-market both checked stores
                        // secondsMarket's value.
                        if (beforeEventStartSelect.IsChecked == true)
                        {
                            editedCondition.Minutes = Convert.ToInt32(secondsEvent.Text);
                        }

                        if (afterEventStartSelect.IsChecked == true)
                        {
                            editedCondition.Minutes = Convert.ToInt32(secondsEventAfter.Text);
                        }

                        if (openMarketSelect.IsChecked == true)
                        {
                            editedCondition.Minutes = Convert.ToInt32(secondsMarket.Text);
                        }
                        
                        // editedCondition is a reference to the item taken from the list, so the
                        // changes above are already inside conditionsSelected. Clearing it here
                        // ends the edit for this object. conditionId is then set to the list size,
                        // so the next new condition gets the following number.
                        editedCondition = null;
                        conditionId = conditionsSelected.Count;
                        // Clearing and resetting ItemsSource makes the ItemsControl rebuild its
                        // items from the same list, so the edited values appear. An empty list
                        // leaves the source null.
                        conditionsAlertItemsControl.ItemsSource = null;
                        if (conditionsSelected.Count > 0)
                        {
                            conditionsAlertItemsControl.ItemsSource = conditionsSelected;
                            
                        }
                        cleanCondition();
                    }
                }
                else if (conditionDescriptionTxt.Text.Length > 1)
                {
                    //management arguments
                    if (closeMarketSelect.IsChecked.HasValue || openMarketSelect.IsChecked.HasValue ||
                        winnerSelect.IsChecked.HasValue || notWinnerSelect.IsChecked.HasValue ||
                        beforeEventStartSelect.IsChecked.HasValue || afterEventStartSelect.IsChecked.HasValue)
                    {
                        // Without a checked timing option, the new condition gets 1 as its minutes
                        // value. The if/else chain gives open-market priority over before-start,
                        // and before-start over after-start.
                        var seconds = 1;

                        if (openMarketSelect.IsChecked == true)
                        {
                            seconds = Convert.ToInt32(secondsMarket.Text);
                        }
                        else if (beforeEventStartSelect.IsChecked == true)
                        {
                            seconds = Convert.ToInt32(secondsEvent.Text);
                        }
                        else if (afterEventStartSelect.IsChecked == true)
                        {
                            seconds = Convert.ToInt32(secondsEventAfter.Text);
                        }

                        // A winner or not-winner trigger also needs a row picked in
                        // triggerSelectionListBox. Without one, nothing is added and the form is
                        // not cleared, but the three section boxes below are still unchecked.
                        if (winnerSelect.IsChecked == true || notWinnerSelect.IsChecked == true)
                        {
                            if (triggerSelectionListBox.SelectedIndex >= 0)
                            {
                                // The market type comes from the selected row's Name. With no row
                                // selected, the cast value is null, so .Name throws, the catch
                                // logs it, and nothing is added. The odds and matched parsing
                                // follow the same rules as the edit branch.
                                var condition = new Condition(conditionDescriptionTxt.Text, ((EventType)marketTypesAlertDataGrid.SelectedItem).Name.ToString(), selectionListBox.SelectedIndex == selectionListBox.Items.Count - 1 ? -1 : selectionListBox.SelectedIndex,
                                    Convert.ToDouble(oddMinTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture), Convert.ToDouble(oddMaxTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture), Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(valueMax.Value)),
                                    beforeEventStartSelect.IsChecked == true ? true : false, afterEventStartSelect.IsChecked == true ? true : false, seconds, openMarketSelect.IsChecked == true ? true : false,
                                    closeMarketSelect.IsChecked == true ? true : false, winnerSelect.IsChecked == true ? true : false, notWinnerSelect.IsChecked == true ? true : false, triggerSelectionListBox.SelectedIndex);
                                // This id comes from incrementing conditionId, while the other
                                // branch uses the list size plus one. With two conditions already
                                // added and conditionId at 2, both give 3.
                                conditionId++;
                                condition.Id = conditionId;
                                conditionsSelected.Add(condition);
                                cleanCondition();
                            }
                        }
                        else
                        {
                            var condition = new Condition(conditionDescriptionTxt.Text, ((EventType) marketTypesAlertDataGrid.SelectedItem).Name.ToString(),  selectionListBox.SelectedIndex == selectionListBox.Items.Count - 1 ? -1 : selectionListBox.SelectedIndex,
                                Convert.ToDouble(oddMinTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture), Convert.ToDouble(oddMaxTextBox.Text.Replace(",", "."), CultureInfo.InvariantCulture), Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(valueMax.Value)),
                                beforeEventStartSelect.IsChecked == true ? true : false, afterEventStartSelect.IsChecked == true ? true : false, seconds, openMarketSelect.IsChecked == true ? true : false,
                                closeMarketSelect.IsChecked == true ? true : false, winnerSelect.IsChecked == true ? true : false, notWinnerSelect.IsChecked == true ? true : false, triggerSelectionListBox.SelectedIndex);
                            // The id is the new position counted from one: with two conditions
                            // already in the list, the new one gets Id 3 and becomes the third
                            // item.
                            conditionId = conditionsSelected.Count + 1;
                            condition.Id = conditionId;
                            conditionsSelected.Add(condition);
                            cleanCondition();
                        }
                    }
                }

                // These three section boxes are unchecked after every run of this handler, whether
                // a condition was added, edited or rejected. They are only skipped when an
                // exception jumps to the catch.
                marketTypAlertCheckBox.IsChecked = false;
                oddsAlertCheckBox.IsChecked = false;
                triggerAlertCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        /// <summary>
        /// Method triggered when condition is selecte in to main window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void conditionsAlertItemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The handler fires when the selection changes and also when it is cleared. A null
                // selection does nothing, so any edit already in progress stays active.
                if (((ListBox)sender).SelectedItem != null)
                {
                    // The sender is cast to ListBox. If this handler is attached to another kind
                    // of control, the cast throws and is logged.
                    var selCondition = (Condition)((ListBox)sender).SelectedItem;
                    // cleanCondition runs before editedCondition and isEditCondition are set. The
                    // form is emptied first, and then the selected condition's values are written
                    // over it.
                    cleanCondition();
                    // From here, edit_Click runs in edit mode and writes into this same object,
                    // not into a copy.
                    editedCondition = selCondition;
                    isEditCondition = true;
                    

                    // All three sections are checked so that the fields filled in below are shown
                    // for editing.
                    marketTypAlertCheckBox.IsChecked = true;
                    oddsAlertCheckBox.IsChecked = true;
                    triggerAlertCheckBox.IsChecked = true;
                    EventType eventTypeData = null;

                    // Market types are matched by Name against the condition's MarketType string.
                    // The first match wins. With no match, eventTypeData stays null and the grid
                    // selection is cleared.
                    foreach (EventType eventType in marketTypesAlertDataGrid.Items)
                    {
                        if (eventType.Name.Equals(selCondition.MarketType))
                        {
                            eventTypeData = eventType;
                            break;
                        }
                    }

                    marketTypesAlertDataGrid.SelectedItem = eventTypeData;
                    // ToString uses the current culture, so a comma-decimal culture shows 1.5 as
                    // "1,5". edit_Click turns that comma back into a dot before parsing.
                    oddMinTextBox.Text = selCondition.MinOdd.ToString();
                    oddMaxTextBox.Text = selCondition.MaxOdd.ToString();
                    // This reverses the lookup in edit_Click: the stored amount is turned into an
                    // int and searched for in MatchedRangeValues, and its position becomes the
                    // slider value. An amount that is not in the list would give -1.
                    valueMax.Value = Util.Util.MatchedRangeValues.IndexOf(Convert.ToInt32(selCondition.MinMatched));
                    // Each flag is copied to its check box. Because the check boxes are now set
                    // through code, their Checked handlers can run as well and uncheck the
                    // selection boxes and swap the minutes panels.
                    closeMarketSelect.IsChecked = selCondition.IsMarketClosed ? true : false;
                    openMarketSelect.IsChecked = selCondition.IsMarketOpen ? true : false;
                    beforeEventStartSelect.IsChecked = selCondition.IsBeforeStart ? true : false;
                    afterEventStartSelect.IsChecked = selCondition.IsAfterStart ? true : false;
                    winnerSelect.IsChecked = selCondition.IsMarketWinner ? true : false;
                    notWinnerSelect.IsChecked = selCondition.IsNotWinner ? true : false;
                    conditionDescriptionTxt.Text = selCondition.Description;

                    // Minutes is written only to the counter of the checked timing option. The
                    // other counters keep the values cleanCondition left in them.
                    if (beforeEventStartSelect.IsChecked == true)
                    {
                        secondsEvent.Text = selCondition.Minutes.ToString();
                    }                    
                    
                    if (afterEventStartSelect.IsChecked == true)
                    {
                        secondsEventAfter.Text = selCondition.Minutes.ToString();
                    }

                    if (openMarketSelect.IsChecked == true)
                    {
                        secondsMarket.Text = selCondition.Minutes.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Unselects the competitions selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteAllCompetition_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The filters are hidden whether or not anything gets cleared.
                HideFilters();
                // Clears the whole competition selection. When the grid is missing or has no
                // selected rows, a message window opens instead.
                if (competitionsAlertDataGrid != null && competitionsAlertDataGrid.SelectedItems.Count > 0)
                {
                    competitionsAlertDataGrid.UnselectAll();
                }
                else
                {
                    mainWindow.AddMessageWindow(Strings.Strings.Msg_07, Strings.Strings.Msg_08, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                }
                // Both selection boxes are unchecked after either outcome.
                selectionCheckBox.IsChecked = false;
                triggerSelectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        
        private void closeMarketSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking the closed-market option unchecks both selection boxes, like the other
                // option handlers.
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void openMarketSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Open-market option: both selection boxes are unchecked.
                triggerSelectionCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void selectionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking the selection box unchecks the trigger selection box, so the two are
                // never both left checked by this handler.
                triggerSelectionCheckBox.IsChecked = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        private void sportAlertCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking the alert box collapses every filter and alert grid. It resets the
                // min/max sliders to their full range, clears the sport selection, and hides the
                // alert user control.
                HideFilters();
                sportsGrid.Visibility = Visibility.Collapsed;
                competitinGrid.Visibility = Visibility.Collapsed;
                marketGrid.Visibility = Visibility.Collapsed;
                oddsGrid.Visibility = Visibility.Collapsed;
                moreGrid.Visibility = Visibility.Collapsed;
                yourSelectionGrid.Visibility = Visibility.Collapsed;
                competitinAlertGrid.Visibility = Visibility.Collapsed;
                marketAlertGrid.Visibility = Visibility.Collapsed;
                oddsAlertGrid.Visibility = Visibility.Collapsed;
                triggerAlertGrid.Visibility = Visibility.Collapsed;
                resumeAlertGrid.Visibility = Visibility.Collapsed;

                // slValueMax goes to its own Maximum rather than a fixed number, so the reset
                // follows whatever range the slider is set to.
                slValueMin.Value = 0;
                slValueMax.Value = slValueMax.Maximum;
                sportsFilterDataGrid.SelectedIndex = -1;
                ucAlerts.Visibility = Visibility.Hidden;

                ((UCAlerts)ucAlerts.Content).ResetAlert();
                ((UCAlerts)ucAlerts.Content).IsEdit =false;
                ((UCAlerts)ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = true;
                ((UCAlerts)ucAlerts.Content).AlertEdit = null;
            }
            catch (Exception exception)
            {
                // If any step above throws, for example when ucAlerts.Content is not a UCAlerts,
                // the steps after it are skipped and the failure is only logged.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void sportAlertCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The other two sport filter boxes are unchecked before the alert view opens.
                if(sportFilterCheckBox.IsChecked == true) { sportFilterCheckBox.IsChecked = false; }
                if (openSportFilterCheckBox.IsChecked == true) { openSportFilterCheckBox.IsChecked = false; }

                // UCAlerts is reset to a fresh, non-edit state with its sports grid enabled, so it
                // does not keep a previous alert being edited. Only then is it made visible.
                HideFilters();
                ((UCAlerts)ucAlerts.Content).ResetAlert();
                ((UCAlerts)ucAlerts.Content).IsEdit = false;
                ((UCAlerts)ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = true;
                ((UCAlerts)ucAlerts.Content).AlertEdit = null;

                ucAlerts.Visibility = Visibility.Visible;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        public void ShowGenericAlerts(string eventTypeId)
        {
            try
            {
                // Switches from the alert control to the sports grid and places that grid in
                // column 1.
                ucAlerts.Visibility = Visibility.Hidden;
                sportsGrid.Visibility = Visibility.Visible;
                sportsGrid.SetValue(Grid.ColumnProperty, 1);
                // marketSelections is cleared and given a single entry. Both competition
                // ItemsControls are pointed at this same collection, so both show that one entry.
                marketSelections.Clear();

                marketSelections.Add(new EventType("-1000", Strings.Strings.Home_57));

                if (selectedCompetitionsItemsControl != null)
                {
                    selectedCompetitionsItemsControl.ItemsSource = marketSelections;
                }
                if (selectedCompetitionsAlertItemsControl != null)
                {
                    selectedCompetitionsAlertItemsControl.ItemsSource = marketSelections;
                }

                // The sport row is picked by position in wtFactory.EventTypes, matched on Id. An
                // unknown id makes FindIndex return -1, which clears the selection.
                sportsFilterDataGrid.SelectedIndex = wtFactory.EventTypes.ToList().FindIndex(x => x.Id == eventTypeId);
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

    }
}
