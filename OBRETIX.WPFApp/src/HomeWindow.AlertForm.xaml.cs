/*
 * Manages the home window's alert-building form. It resets the form's inputs and moves between the
 * competition step and the market, odds, trigger and summary panels. It keeps the list of chosen
 * conditions and saves a new or edited alert into the user's alert list. Confirming the
 * competition step shows the condition panels and calls add_Click to preselect a default market
 * type. Conditions collect in conditionsSelected, and saveAlert_Click points
 * conditionsSelectedFinal at them before SaveAlert builds the Filter. Every handler catches any
 * exception and logs it with the class and method name, so the window keeps running.
 */
using entities = OBRETIX.Core.TO;
using o = OBRETIX.Core.TO.Alerts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace OBRETIX.WPFApp
{
    public partial class HomeWindow : WT.Util.BaseWindow
    {

        /// <summary>
        /// Resets the whole alert form: every condition input, the alert name and both condition
        /// collections. Each control is null-checked so the reset still works when a named control
        /// is not yet assigned, as can happen when a Checked handler fires while the XAML is still
        /// loading.
        /// </summary>
        public void cleanAlerts()
        {
            try
            {
                // These two checkboxes are unchecked here and in almost every handler below
                // whenever a condition input changes.
                if (triggerSelectionCheckBox != null) { triggerSelectionCheckBox.IsChecked = false; }
                if (selectionCheckBox != null) { selectionCheckBox.IsChecked = false; }
                if (valueMax != null) { valueMax.Value = 0; }
                // Written after valueMax, so it replaces the text that valueMax_ValueChanged sets
                // when the slider value changes to 0.
                if (valueMaxTextBlock != null) { valueMaxTextBlock.Text = "0"; }
                // Default odds range for a fresh form is 1.01 to 1000.
                if (oddMinTextBox != null) { oddMinTextBox.Text = "1.01"; }
                if (oddMaxTextBox != null) { oddMaxTextBox.Text = "1000"; }
                if (selectionListBox != null) { selectionListBox.SelectedIndex = -1; }
                if (triggerSelectionListBox != null) { triggerSelectionListBox.SelectedIndex = -1; }
                // Unlike cleanCondition, which checks beforeEventStartSelect, the full reset
                // leaves all timing options unchecked.
                if (beforeEventStartSelect != null) { beforeEventStartSelect.IsChecked = false; }
                if (afterEventStartSelect != null) { afterEventStartSelect.IsChecked = false; }
                if (closeMarketSelect != null) { closeMarketSelect.IsChecked = false; }
                if (openMarketSelect != null) { openMarketSelect.IsChecked = false; }
                if (winnerSelect != null) { winnerSelect.IsChecked = false; }
                if (notWinnerSelect != null) { notWinnerSelect.IsChecked = false; }
                if (secondsEvent != null) { secondsEvent.Text = "0"; }
                if (secondsEventAfter != null) { secondsEventAfter.Text = "0"; }
                if (secondsMarket != null) { secondsMarket.Text = "0"; }
                if (conditionDescriptionTxt != null) { conditionDescriptionTxt.Text = string.Empty; }

                // Restarts the condition id counter together with the condition lists.
                conditionId = 0;
                // New collection instances are assigned rather than cleared, so an object that
                // still holds the previous collection, such as a saved alert built from it, keeps
                // its contents.
                conditionsSelected = new ObservableCollection<o.Condition>();
                conditionsSelectedFinal = new ObservableCollection<o.Condition>();
                // The items control is rebound because it still points at the old collection
                // instance.
                if (conditionsAlertItemsControl != null) { conditionsAlertItemsControl.ItemsSource = conditionsSelected; }
                if (alertNameTextBlock != null) { alertNameTextBlock.Text = string.Empty; }
                // The label sits in front of the name box as a placeholder;
                // alertNameLabel_MouseLeftButtonDown hides it when the user starts typing a name.
                if (alertNameLabel != null) { alertNameLabel.Visibility = Visibility.Visible; }
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name plus the method name, both read
                // through reflection; the exception is not rethrown.
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Limpa a ambiante das selecções do alerta
        /// </summary>
        public void cleanCondition()
        {
            try
            {
                if (marketTypesAlertDataGrid != null) { marketTypesAlertDataGrid.SelectedIndex = -1; }
                if (valueMax != null) { valueMax.Value = 0; }
                if (valueMaxTextBlock != null) { valueMaxTextBlock.Text = "0"; }
                if (oddMinTextBox != null) { oddMinTextBox.Text = "1.01"; }
                if (oddMaxTextBox != null) { oddMaxTextBox.Text = "1000"; }
                if (selectionListBox != null) { selectionListBox.SelectedIndex = -1; }
                if (triggerSelectionListBox != null) { triggerSelectionListBox.SelectedIndex = -1; }
                if (triggerSelectionCheckBox != null) { triggerSelectionCheckBox.IsChecked = false; }
                if (selectionCheckBox != null) { selectionCheckBox.IsChecked = false; }
                if (beforeEventStartSelect != null) { beforeEventStartSelect.IsChecked = true; }
                if (afterEventStartSelect != null) { afterEventStartSelect.IsChecked = false; }
                if (closeMarketSelect != null) { closeMarketSelect.IsChecked = false; }
                if (openMarketSelect != null) { openMarketSelect.IsChecked = false; }
                if (winnerSelect != null) { winnerSelect.IsChecked = false; }
                if (notWinnerSelect != null) { notWinnerSelect.IsChecked = false; }
                if (secondsEvent != null) { secondsEvent.Text = "0"; }
                if (secondsEventAfter != null) { secondsEventAfter.Text = "0"; }
                if (secondsMarket != null) { secondsMarket.Text = "0"; }
                if (conditionDescriptionTxt != null) { conditionDescriptionTxt.Text = string.Empty; }

                // Clearing the edited condition means later input is no longer tied to a
                // previously selected condition.
                editedCondition = null;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Rebuilds marketSelections from the competitions currently selected in the grid. It
        /// copies each one's Id and Name into a new EventType rather than reusing the grid item.
        /// </summary>
        private void competitionsAlertDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                // The collection is emptied and refilled in place, so it always mirrors the
                // current grid selection.
                marketSelections.Clear();
                if (competitionsAlertDataGrid.SelectedItems.Count > 0)
                {
                    // Example: two selected competitions produce two entries, in the grid's
                    // SelectedItems order.
                    foreach (entities.EventType c in competitionsAlertDataGrid.SelectedItems)
                    {
                        marketSelections.Add(new entities.EventType(c.Id, c.Name));
                    }
                }
                else
                {
                    // With nothing selected, a single placeholder entry with id "-1000" and the
                    // Home_57 label is shown instead of an empty list.
                    marketSelections.Add(new entities.EventType("-1000", Strings.Strings.Home_57));
                }

                if (marketSelections.Count > 0) { selectedCompetitionsAlertItemsControl.ItemsSource = marketSelections; }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Prepares the form for a new condition. It resets the condition inputs, checks the three
        /// step checkboxes, leaves condition-edit mode and selects a default market type.
        /// competitionAlertContinueCheckBox_Click also calls it with null arguments, which is
        /// possible because neither argument is read.
        /// </summary>
        private void add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cleanCondition();
                marketTypAlertCheckBox.IsChecked = true;
                oddsAlertCheckBox.IsChecked = true;
                triggerAlertCheckBox.IsChecked = true;

                isEditCondition = false;
                // Deselects any condition in the list so none appears to be under edit while a new
                // one is being built.
                if (conditionsAlertItemsControl != null && conditionsAlertItemsControl.SelectedItem != null) { conditionsAlertItemsControl.SelectedIndex = -1; }
                if (marketTypesAlertDataGrid != null)
                {
                    // The grid's ItemsSource must be a List<EventType>. Any other type, or null,
                    // makes the cast or FindIndex throw, and the handler then only logs.
                    List<entities.EventType> e2 = (List<entities.EventType>)marketTypesAlertDataGrid.ItemsSource;
                    // Default market type lookup uses exact, case-sensitive name matches in this
                    // order: MATCH_ODDS, then WIN, then WINNER, and finally the first row.
                    // Example: for rows ["OVER_UNDER", "WIN"], MATCH_ODDS gives -1, WIN gives 1,
                    // so row 1 is selected.
                    int selecti = e2.FindIndex(delegate (entities.EventType l) {
                        return l.Name.Equals("MATCH_ODDS");
                    });
                    if (selecti < 0)
                    {
                        selecti = e2.FindIndex(delegate (entities.EventType l) {
                            return l.Name.Equals("WIN");
                        });
                        if (selecti < 0)
                        {
                            selecti = e2.FindIndex(delegate (entities.EventType l) {
                                return l.Name.Equals("WINNER");
                            });
                            if (selecti < 0)
                            {
                                selecti = 0;
                            }
                        }
                    }
                    marketTypesAlertDataGrid.SelectedIndex = selecti;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Turns the name placeholder into an editable field. It hides the label and moves keyboard
        /// focus into the name box.
        /// </summary>
        private void alertNameLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                alertNameLabel.Visibility = Visibility.Hidden;
                selectionCheckBox.IsChecked = false;
                triggerSelectionCheckBox.IsChecked = false;
                // Focusable is set first because WPF does not give focus to an element whose
                // Focusable is false.
                alertNameTextBlock.Focusable = true;
                alertNameTextBlock.Focus();
                Keyboard.Focus(alertNameTextBlock);
                // Marking the event handled stops the click from bubbling on to parent elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Returns to the competition step. The four condition panels are hidden and the
        /// competition panel is shown.
        /// </summary>
        private void editCompetition_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                marketAlertGrid.Visibility = Visibility.Hidden;
                oddsAlertGrid.Visibility = Visibility.Hidden;
                triggerAlertGrid.Visibility = Visibility.Hidden;
                resumeAlertGrid.Visibility = Visibility.Hidden;
                competitinAlertGrid.Visibility = Visibility.Visible;
                selectionCheckBox.IsChecked = false;
                triggerSelectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Deletes one condition from the list. The clicked Image carries the condition's Id in its
        /// Tag, for example a Tag of "3" removes the condition whose Id is 3.
        /// </summary>
        private void removeConditionImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Convert.ToInt32 throws if the Tag cannot be read as a number, and then nothing
                // is removed.
                int alertId = Convert.ToInt32(((Image)sender).Tag);
                // The inputs are reset before removal so that no leftover values from the removed
                // condition stay on screen.
                cleanCondition();
                marketTypAlertCheckBox.IsChecked = false;
                oddsAlertCheckBox.IsChecked = false;
                triggerAlertCheckBox.IsChecked = false;
                selectionCheckBox.IsChecked = false;
                triggerSelectionCheckBox.IsChecked = false;

                // The count check guarantees that FirstOrDefault finds an item. If several
                // conditions share the Id, only the first one is removed.
                if (conditionsSelected.Count((o.Condition l) => l.Id == alertId) > 0)
                {
                    conditionsSelected.Remove(conditionsSelected.FirstOrDefault((o.Condition l) => l.Id == alertId));
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Abandons the alert being built or edited. It unchecks the sport checkboxes, hides all
        /// five panels, leaves alert-edit mode and resets the form.
        /// </summary>
        private void cancelAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                sportFilterCheckBox.IsChecked = false;
                sportAlertCheckBox.IsChecked = false;
                competitinAlertGrid.Visibility = Visibility.Hidden;
                marketAlertGrid.Visibility = Visibility.Hidden;
                oddsAlertGrid.Visibility = Visibility.Hidden;
                triggerAlertGrid.Visibility = Visibility.Hidden;
                resumeAlertGrid.Visibility = Visibility.Hidden;
                isEditAlert = false;
                cleanAlerts();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        /// <summary>
        /// Saves the form either over an existing alert (isEditAlert) or as a new alert, then
        /// closes the panels and resets the form on success. In edit mode nothing happens, and no
        /// message appears, unless exactly one stored alert has the same name as editedFilter.
        /// </summary>
        private void saveAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isEditAlert)
                {
                    if (wtFactory.UserOptions.Alerts.Count((entities.Filter l) => l.Name == editedFilter.Name) == 1)
                    {
                        // This shares the same collection object rather than copying it.
                        // cleanAlerts later assigns new instances, so the shared collection is not
                        // emptied by the reset.
                        conditionsSelectedFinal = conditionsSelected;
                        entities.Filter savedAlert = wtFactory.UserOptions.Alerts.FirstOrDefault((entities.Filter l) => l.Name == editedFilter.Name);
                        // A complete Filter is built from the form, and then only its fields are
                        // copied onto the stored alert. That keeps the same object in the Alerts
                        // list and anywhere else it is referenced.
                        entities.Filter editedAlert = SaveAlert();
                        savedAlert.EventType = editedAlert.EventType;
                        savedAlert.Name = editedAlert.Name;
                        savedAlert.Competitions = editedAlert.Competitions;
                        savedAlert.Conditions = editedAlert.Conditions;
                        savedAlert.OddsWidth = editedAlert.OddsWidth;
                        sportFilterCheckBox.IsChecked = false;
                        sportAlertCheckBox.IsChecked = false;
                        competitinAlertGrid.Visibility = Visibility.Hidden;
                        marketAlertGrid.Visibility = Visibility.Hidden;
                        oddsAlertGrid.Visibility = Visibility.Hidden;
                        triggerAlertGrid.Visibility = Visibility.Hidden;
                        resumeAlertGrid.Visibility = Visibility.Hidden;
                        cleanAlerts();
                        isEditAlert = false;
                        // Setting -1 first forces a selection change even when the target index is
                        // the same as the current one.
                        marketsTabControl.SelectedIndex = -1;
                        // The tab index is the saved alert's position in UserOptions.Filters;
                        // IndexOf returns -1 when it is not found there.
                        marketsTabControl.SelectedIndex = wtFactory.UserOptions.Filters.IndexOf(savedAlert);
                        // The alert's collected markets and events are emptied after the edit.
                        savedAlert.Markets.Clear();
                        savedAlert.AlertEvents.Clear();
                    }
                }
                else
                {
                    // A new alert needs at least one condition; otherwise the Home_95 message is
                    // shown.
                    if (conditionsSelected.Count > 0)
                    {
                        conditionsSelectedFinal = conditionsSelected;
                        // The Filter is built before the checks below, so it is discarded if they
                        // fail.
                        entities.Filter newAlert = SaveAlert();
                        // The new alert's name must not match any stored alert, and the name box
                        // must hold more than 3 characters. Example: "Test" (4) passes, "abc" (3)
                        // shows the Msg_03 message.
                        if (wtFactory.UserOptions.Alerts.Count((entities.Filter l) => l.Name == newAlert.Name) == 0 && alertNameTextBlock.Text.Length > 3)
                        {
                            wtFactory.UserOptions.Alerts.Add(newAlert);
                            openAlertsDataGrid.SelectedItems.Add(newAlert);
                            // The new alert is placed first, followed by every existing filter, in
                            // the list passed to RefreshFilters; tab 0 is then selected.
                            List<entities.Filter> filtersRef = new List<entities.Filter>();
                            filtersRef.Add(newAlert);
                            filtersRef.AddRange(wtFactory.UserOptions.Filters);

                            wtFactory.RefreshFilters(filtersRef);
                            marketsTabControl.SelectedIndex = 0;

                            sportFilterCheckBox.IsChecked = false;
                            sportAlertCheckBox.IsChecked = false;
                            competitinAlertGrid.Visibility = Visibility.Hidden;
                            marketAlertGrid.Visibility = Visibility.Hidden;
                            oddsAlertGrid.Visibility = Visibility.Hidden;
                            triggerAlertGrid.Visibility = Visibility.Hidden;
                            resumeAlertGrid.Visibility = Visibility.Hidden;
                            cleanAlerts();
                        }
                        else
                        {
                            // Shared rejection path for a duplicate name or a name that is too
                            // short, shown as an OK-only message.
                            mainWindow.AddMessageWindow(Strings.Strings.Msg_03, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                    else
                    {
                        mainWindow.AddMessageWindow(Strings.Strings.Home_95, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Checking this box unchecks oddsView2EventCheckBox, oddsView3EventCheckBox and
        /// oddsVisibilityEventCheckBox. Unchecking raises Unchecked rather than Checked, so these
        /// handlers do not call one another.
        /// </summary>
        private void oddsView1EventCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                oddsView2EventCheckBox.IsChecked = false;
                oddsView3EventCheckBox.IsChecked = false;
                oddsVisibilityEventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same rule for the second view option: it unchecks the other three view and visibility
        /// boxes.
        /// </summary>
        private void oddsView2EventCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                oddsView1EventCheckBox.IsChecked = false;
                oddsView3EventCheckBox.IsChecked = false;
                oddsVisibilityEventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same rule for the third view option: checking it clears the other three.
        /// </summary>
        private void oddsView3EventCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                oddsView2EventCheckBox.IsChecked = false;
                oddsView1EventCheckBox.IsChecked = false;
                oddsVisibilityEventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The visibility option takes part in the same exclusive group as the three view options.
        /// </summary>
        private void oddsVisibilityEventCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                oddsView2EventCheckBox.IsChecked = false;
                oddsView3EventCheckBox.IsChecked = false;
                oddsView1EventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switching to filter mode clears the sports grid selection, hides the competition, odds,
        /// trigger and summary panels, and fully resets the alert form. The null checks cover a
        /// Checked event that fires while the window is still loading.
        /// </summary>
        private void filterSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sportsFilterDataGrid != null) { sportsFilterDataGrid.SelectedIndex = -1; }
                if (competitinAlertGrid != null) { competitinAlertGrid.Visibility = Visibility.Hidden; }
                if (oddsAlertGrid != null) { oddsAlertGrid.Visibility = Visibility.Hidden; }
                if (triggerAlertGrid != null) { triggerAlertGrid.Visibility = Visibility.Hidden; }
                if (resumeAlertGrid != null) { resumeAlertGrid.Visibility = Visibility.Hidden; }
                cleanAlerts();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switching to alert mode performs the same reset as filterSelect_Checked.
        /// </summary>
        private void AlertSelect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sportsFilterDataGrid != null) { sportsFilterDataGrid.SelectedIndex = -1; }
                if (competitinAlertGrid != null) { competitinAlertGrid.Visibility = Visibility.Hidden; }
                if (oddsAlertGrid != null) { oddsAlertGrid.Visibility = Visibility.Hidden; }
                if (triggerAlertGrid != null) { triggerAlertGrid.Visibility = Visibility.Hidden; }
                if (resumeAlertGrid != null) { resumeAlertGrid.Visibility = Visibility.Hidden; }
                cleanAlerts();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Leaves the competition step. It hides the competition and sports grids, shows the four
        /// condition panels, applies timing defaults and starts a new condition.
        /// </summary>
        private void competitionAlertContinueCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                competitinAlertGrid.Visibility = Visibility.Hidden;
                sportsGrid.Visibility = Visibility.Hidden;
                marketAlertGrid.Visibility = Visibility.Visible;
                oddsAlertGrid.Visibility = Visibility.Visible;
                triggerAlertGrid.Visibility = Visibility.Visible;
                resumeAlertGrid.Visibility = Visibility.Visible;
                marketTypAlertCheckBox.IsChecked = false;
                oddsAlertCheckBox.IsChecked = false;
                triggerAlertCheckBox.IsChecked = false;
                // This scroll uses the selection from before add_Click picks the default market
                // type.
                if (marketTypesAlertDataGrid.SelectedItem != null) { marketTypesAlertDataGrid.ScrollIntoView(marketTypesAlertDataGrid.SelectedItem); }
                beforeEventStartSelect.IsChecked = true;
                secondsEvent.Text = "0";
                secondsEventAfter.Text = "0";
                // add_Click runs last, so its cleanCondition reset and its re-checking of the
                // three step checkboxes replace the values set above.
                add_Click(null, null);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

        }

        /// <summary>
        /// Any change of the chosen selection unchecks the two selection checkboxes.
        /// </summary>
        private void selectionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                selectionCheckBox.IsChecked = false;
                triggerSelectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Normalizes the minimum odd when the box loses focus. A comma is replaced by a dot and
        /// the text is parsed with the invariant culture, then written back with the current
        /// culture's ToString. Example: "1,5" parses as 1.5. Text that cannot be parsed is left
        /// unchanged.
        /// </summary>
        private void oddMinTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = value.ToString();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the minimum odd up by one increment. The parsed value goes through GetRealOdd, and
        /// GetOdd is asked for an offset of +1; the result replaces the text. If parsing fails,
        /// only the two checkboxes are cleared.
        /// </summary>
        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = entities.Tool.GetOdd(entities.Tool.GetRealOdd(value), 1).ToString();
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as oddUp_MouseLeftButtonDown, but it asks GetOdd for an offset of -1 to step the
        /// minimum odd down.
        /// </summary>
        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMinTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMinTextBox.Text = entities.Tool.GetOdd(entities.Tool.GetRealOdd(value), -1).ToString();
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Normalizes the maximum odd in the same way as oddMinTextBox_LostFocus, and also clears
        /// the two selection checkboxes.
        /// </summary>
        private void oddMaxTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = value.ToString();
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the maximum odd up, using the same GetRealOdd/GetOdd path with an offset of +1.
        /// </summary>
        private void oddUpMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = entities.Tool.GetOdd(entities.Tool.GetRealOdd(value), 1).ToString();
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the maximum odd down, using an offset of -1.
        /// </summary>
        private void oddDownMax_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double value = 0;
                if (Double.TryParse(oddMaxTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    oddMaxTextBox.Text = entities.Tool.GetOdd(entities.Tool.GetRealOdd(value), -1).ToString();
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shows the matched-value limit for the slider position. The slider value is rounded to an
        /// index into Util.MatchedRangeValues. Example: with 5 values, position 4 shows "∞" in a
        /// large font, and position 2 shows the third value in a 12-point font.
        /// </summary>
        private void valueMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, so 2.5 becomes 2.
                int selected = Convert.ToInt32(valueMax.Value);
                // The null check covers a ValueChanged event raised before the text block is
                // assigned during loading.
                if (valueMaxTextBlock != null)
                {
                    if (Util.Util.MatchedRangeValues.Count - 1 == selected)
                    {
                        valueMaxTextBlock.Text = "∞";
                        valueMaxTextBlock.FontSize = 24;
                    }
                    else
                    {
                        // An index past the end makes ElementAt throw. The text is then left
                        // unchanged, the two selection checkboxes stay as they were, and the
                        // exception is only logged.
                        valueMaxTextBlock.Text = Util.Util.MatchedRangeValues.ElementAt(selected).ToString() ?? "";
                        valueMaxTextBlock.FontSize = 12;
                    }
                }
                triggerSelectionCheckBox.IsChecked = false; selectionCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            { wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex); }
        }
    }
}
