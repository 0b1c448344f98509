/*
 * Event handlers for the filter and alert editing panels of the home window. The match-range
 * slider turns positions into values from Util.Util.MatchedRangeValues. The odds and competition
 * lists copy their selections into summary text and into the shared marketSelections collection,
 * where the entry with Id "-1000" stands for "nothing selected". The new-filter, open-filter and
 * alert check boxes switch panels, and the drag-and-drop handlers reorder
 * wtFactory.UserOptions.Filters. Most handlers first call HideFilters, and the handlers read and
 * set shared state: isEdit, isEditAlert, editedFilter and wtFactory.UserOptions. Handlers with a
 * try block log any exception through wtFactory.Logger instead of passing it on, so a failure can
 * leave the form partly updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.UserControls;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow : BaseWindow
    {
        #region Methods DEFAULT Sliders

        /// <summary>
        /// Each slider position is an index into Util.Util.MatchedRangeValues, not a value itself.
        /// For example, with 10 entries, position 9 shows "∞" in size 24 and position 3 shows the
        /// entry at index 3 in size 12.
        /// </summary>
        private void slValueMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Convert.ToInt32 rounds the double to the nearest integer, and a half goes to the
                // even neighbour, so 2.5 gives 2 and 3.5 gives 4.
                int indexMax = Convert.ToInt32(slValueMax.Value);
                int indexMin = Convert.ToInt32(slValueMin.Value);

                // These element fields can still be null if the event fires while the window's
                // XAML is loading, which is why each one is checked before use.
                if (this.sValueMaxTextBlock != null)
                {
                    // The infinity text depends on the list length, while the range label below
                    // depends on the slider's Maximum. The two agree on what counts as the open
                    // top end only when Maximum equals Count - 1.
                    if (Util.Util.MatchedRangeValues.Count - 1 == indexMax)
                    {
                        this.sValueMaxTextBlock.Text = "∞";
                        this.sValueMaxTextBlock.FontSize = 24;
                    }
                    else
                    {
                        this.sValueMaxTextBlock.Text = Util.Util.MatchedRangeValues.ElementAt<double>(indexMax).ToString();
                        this.sValueMaxTextBlock.FontSize = 12;
                    }
                }

                if (this.matchRangeTextBlockMin != null && this.matchRangeTextBlockMax != null)
                {
                    // "N0" gives group separators and no decimals in the current culture, so
                    // 1500.0 shows as "1,500" under en-US.
                    this.matchRangeTextBlockMin.Text = string.Format("{0}   {1}", OBRETIX.WPFApp.Strings.Strings.Home_27, Util.Util.MatchedRangeValues.ElementAt<double>(Convert.ToInt32(slValueMin.Value)).ToString("N0"));
                    // Below Maximum, the numeric upper bound is written and
                    // matchRangeTextBlockMaxInfin is made visible. At Maximum, only the caption
                    // with trailing spaces remains and that element is hidden.
                    if (slValueMax.Value != slValueMax.Maximum)
                    {
                        matchRangeTextBlockMaxInfin.Visibility = Visibility.Visible;
                        this.matchRangeTextBlockMax.Text = string.Format("{0}   {1}", OBRETIX.WPFApp.Strings.Strings.Home_28, Util.Util.MatchedRangeValues.ElementAt<double>(Convert.ToInt32(slValueMax.Value)).ToString("N0"));
                    }
                    else
                    {
                        matchRangeTextBlockMaxInfin.Visibility = Visibility.Hidden;
                        this.matchRangeTextBlockMax.Text = string.Format("{0}   ", OBRETIX.WPFApp.Strings.Strings.Home_28);
                    }
                }

            }
            catch (System.Exception ex)
            {
            	// The log key is the declaring type's full name plus the method name, so every
            	// handler in this file logs under its own name.
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Methods DEFAULT Events
        /// <summary>
        /// Builds "&lt;Tool_13&gt; 1 - &lt;item content&gt;" for the first odds list. An empty
        /// selection gives an empty content part.
        /// </summary>
        private void odd1ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                // Items are expected to be ListBoxItem. For any other item the as-cast gives null,
                // reading Content throws, and the catch logs it.
                if (this.oddsView1TextBlock != null)
                    this.oddsView1TextBlock.Text = string.Format("{0} 1 - {1}", OBRETIX.WPFApp.Strings.Strings.Tool_13, this.odd1ListBox.SelectedItem == null ? (object)string.Empty : (this.odd1ListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content);
                // Copies the raw Content of the selected visibility item. This replaces any
                // localized Home_17/18/19 text that oddsVisibilityListBox_SelectionChanged may
                // have set.
                this.visibility1TextBlock.Text = this.oddsVisibilityListBox.SelectedItem == null ? string.Empty : (this.oddsVisibilityListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content.ToString();
                // Clears the check box paired with this odds list after a choice is made.
                oddsView1EventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as odd1ListBox_SelectionChanged but for the second odds list and its own check box.
        /// It still writes the shared visibility1TextBlock.
        /// </summary>
        private void odd2ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                if (this.oddsView2TextBlock != null)
                    this.oddsView2TextBlock.Text = string.Format("{0} 2 - {1}", OBRETIX.WPFApp.Strings.Strings.Tool_13, this.odd2ListBox.SelectedItem == null ? (object)string.Empty : (this.odd2ListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content);
                this.visibility1TextBlock.Text = this.oddsVisibilityListBox.SelectedItem == null ? string.Empty : (this.oddsVisibilityListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content.ToString();
                oddsView2EventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same pattern for the third odds list. All three odds handlers refresh the same
        /// visibility1TextBlock.
        /// </summary>
        private void odd3ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                if (this.oddsView3TextBlock != null)
                    this.oddsView3TextBlock.Text = string.Format("{0} 3 - {1}", OBRETIX.WPFApp.Strings.Strings.Tool_13, this.odd3ListBox.SelectedItem == null ? (object)string.Empty : (this.odd3ListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content);
                this.visibility1TextBlock.Text = this.oddsVisibilityListBox.SelectedItem == null ? string.Empty : (this.oddsVisibilityListBox.SelectedItem as System.Windows.Controls.ListBoxItem).Content.ToString();
                oddsView3EventCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Maps the selected index to localized text: 0 gives Home_17, 1 gives Home_18, 2 gives
        /// Home_19, and any other index, such as -1 after the selection is cleared, gives an empty
        /// string. This is the one handler here with neither a try/catch nor HideFilters, so an
        /// exception propagates to the caller.
        /// </summary>
        private void oddsVisibilityListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Text is checked against null as well, so the element must exist and have text before
            // the mapping runs.
            if (this.visibility1TextBlock != null && this.visibility1TextBlock.Text != null)
            {
                switch (this.oddsVisibilityListBox.SelectedIndex)
                {
                    case 0:
                        this.visibility1TextBlock.Text = OBRETIX.WPFApp.Strings.Strings.Home_17;
                        break;
                    case 1:
                        this.visibility1TextBlock.Text = OBRETIX.WPFApp.Strings.Strings.Home_18;
                        break;
                    case 2:
                        this.visibility1TextBlock.Text = OBRETIX.WPFApp.Strings.Strings.Home_19;
                        break;
                    default:
                        this.visibility1TextBlock.Text = string.Empty;
                        break;
                }
            }
            // The paired check box is cleared even when the text block is still null.
            oddsVisibilityEventCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Rebuilds marketSelections from scratch on every selection change, so it always mirrors
        /// the grid's current selection.
        /// </summary>
        private void competitionsFilterDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                // Clear notifies any control bound to marketSelections at once, so the chips list
                // is briefly empty until the loop below refills it.
                marketSelections.Clear();
                if (competitionsFilterDataGrid.SelectedItems.Count > 0)
                {
                    // Each selected row must be an EventType, or the implicit cast in foreach
                    // throws InvalidCastException. The rows are copied into new EventType objects,
                    // so later removal has to match by Id, not by reference.
                    foreach (EventType filterItem in competitionsFilterDataGrid.SelectedItems)
                    {
                        marketSelections.Add(new EventType(filterItem.Id, filterItem.Name));
                    }
                }
                else
                {
                    // When no rows are selected, a single placeholder with Id "-1000" and caption
                    // Home_57 is shown instead. The remove handler treats this Id as not
                    // removable.
                    marketSelections.Add(new EventType("-1000", OBRETIX.WPFApp.Strings.Strings.Home_57));

                }

                // Both branches above add at least one entry, so this check always passes and the
                // ItemsSource is always assigned.
                if (marketSelections.Count > 0)
                {
                    this.selectedCompetitionsItemsControl.ItemsSource = marketSelections;
                }

            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The clicked remove image carries the competition Id in its Tag. The matching entry
        /// leaves marketSelections and its row is deselected in whichever competitions grid has a
        /// selection.
        /// </summary>
        private void removeCompetitionImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();

                if (this.marketSelections.Count > 0)
                {
                    // Loops over a snapshot, because changing an ObservableCollection while
                    // enumerating it throws InvalidOperationException.
                    ObservableCollection<EventType> marketItems = new ObservableCollection<EventType>(marketSelections.ToList());
                    foreach (var item in marketItems)
                    {
                        // Only a real competition whose Id equals the Tag is removed. The "-1000"
                        // placeholder never is.
                        if (item.Id.Equals(((System.Windows.Controls.Image)sender).Tag.ToString()) && item.Id != "-1000")
                        {
                            marketSelections.Remove(marketSelections.Where(x => x.Id.Equals(((System.Windows.Controls.Image)sender).Tag.ToString())).FirstOrDefault());

                            // A blank EventType is the default, so if no selected row has a
                            // matching Id, Remove is passed an object that is not in
                            // SelectedItems.
                            EventType removeEvent = new EventType("", "");


                            // The filter grid takes precedence. The alert grid is searched only
                            // when the filter grid is null or has nothing selected.
                            if (this.competitionsFilterDataGrid != null && competitionsFilterDataGrid.SelectedItems.Count > 0)
                            {
                                foreach (EventType eventType in competitionsFilterDataGrid.SelectedItems)
                                {
                                    if (eventType.Id.Equals(item.Id))
                                    {
                                        removeEvent = eventType;
                                    }
                                }

                                // Removing from SelectedItems deselects the row, which raises the
                                // grid's SelectionChanged, so handlers on that grid see the
                                // smaller selection.
                                competitionsFilterDataGrid.SelectedItems.Remove(removeEvent);

                            }
                            else if (this.competitionsAlertDataGrid != null && competitionsAlertDataGrid.SelectedItems.Count > 0)
                            {
                                foreach (EventType eventType in competitionsAlertDataGrid.SelectedItems)
                                {
                                    if (eventType.Id.Equals(item.Id))
                                    {
                                        removeEvent = eventType;
                                    }
                                }

                                competitionsAlertDataGrid.SelectedItems.Remove(removeEvent);
                            }

                        }
                        else if (item.Id == "-1000")
                        {
                            this.mainWindow.AddMessageWindow(OBRETIX.WPFApp.Strings.Strings.Msg_07, OBRETIX.WPFApp.Strings.Strings.Msg_08, MessageBoxButtons.OK, "", "");
                        }

                    }



                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region Methods MY FILTERS Events

        /// <summary>
        /// Resets the filter form to its idle state: edit mode off, both sport check boxes cleared,
        /// every filter panel hidden, name cleared, slider at full range, no sport selected.
        /// </summary>
        private void cancelFilterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HideFilters();
                // Marks the routed click as handled so parent elements do not act on it as well.
                e.Handled = true;
                isEdit = false;
                // If the box was checked, this raises its Unchecked event right away, before the
                // resets below run.
                sportFilterCheckBox.IsChecked = false;
                sportAlertCheckBox.IsChecked = false;
                sportsGrid.Visibility = Visibility.Hidden;
                competitinGrid.Visibility = Visibility.Hidden;
                marketGrid.Visibility = Visibility.Hidden;
                oddsGrid.Visibility = Visibility.Hidden;
                moreGrid.Visibility = Visibility.Hidden;
                yourSelectionGrid.Visibility = Visibility.Hidden;
                filterNameTextBlock.Text = string.Empty;
                filterNameLabel.Visibility = Visibility.Visible;
                // Setting the slider values raises ValueChanged when they change, so the range
                // labels are redrawn for the full range.
                slValueMin.Value = 0;
                slValueMax.Value = slValueMax.Maximum;
                sportsFilterDataGrid.SelectedIndex = -1;

            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// HideFilters runs before SaveFilter, so any open filter popups are closed whether or not
        /// saving succeeds.
        /// </summary>
        private void saveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HideFilters();
                e.Handled = true;
                SaveFilter();
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }



        /// <summary>
        /// Goes back to the sport-selection step. Alert and condition state is cleared, only
        /// sportsGrid stays visible, and the sport selection is removed.
        /// </summary>
        private void cancelSports_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();
                this.cleanAlerts();
                this.cleanCondition();
                this.sportsGrid.Visibility = Visibility.Visible;
                this.competitinGrid.Visibility = Visibility.Hidden;
                this.marketGrid.Visibility = Visibility.Hidden;
                this.oddsGrid.Visibility = Visibility.Hidden;
                this.moreGrid.Visibility = Visibility.Hidden;
                this.yourSelectionGrid.Visibility = Visibility.Hidden;
                this.marketAlertGrid.Visibility = Visibility.Hidden;
                this.oddsAlertGrid.Visibility = Visibility.Hidden;
                this.triggerAlertGrid.Visibility = Visibility.Hidden;
                this.resumeAlertGrid.Visibility = Visibility.Hidden;
                this.sportsFilterDataGrid.SelectedIndex = -1;
                // In edit mode the matching sport check box is ticked again so its step stays
                // open. isEdit is tested first, so a filter edit wins if both flags are set.
                if (isEdit)
                {
                    this.sportFilterCheckBox.IsChecked = true;
                }
                else if (isEditAlert)
                {
                    this.sportAlertCheckBox.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Toggles sportFilterCheckBox by hand. GetValueOrDefault treats the null (indeterminate)
        /// state as unchecked, so null becomes true.
        /// </summary>
        private void newFilterCheckBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();
                if (sportFilterCheckBox.IsChecked.GetValueOrDefault())
                {
                    sportFilterCheckBox.IsChecked = false;
                }
                else
                {
                    sportFilterCheckBox.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Sets IsChecked to false inside its own Unchecked handler. The value is already false, so
        /// no further event follows. The handler also hides the alert panels and resets the slider
        /// and sport selection, like the cancel button.
        /// </summary>
        private void sportFilterCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                HideFilters();
                sportFilterCheckBox.IsChecked = false;
                sportsGrid.Visibility = Visibility.Hidden;
                competitinGrid.Visibility = Visibility.Hidden;
                marketGrid.Visibility = Visibility.Hidden;
                oddsGrid.Visibility = Visibility.Hidden;
                moreGrid.Visibility = Visibility.Hidden;
                yourSelectionGrid.Visibility = Visibility.Hidden;
                marketAlertGrid.Visibility = Visibility.Hidden;
                oddsAlertGrid.Visibility = Visibility.Hidden;
                triggerAlertGrid.Visibility = Visibility.Hidden;
                resumeAlertGrid.Visibility = Visibility.Hidden;
                slValueMin.Value = 0;
                slValueMax.Value = slValueMax.Maximum;
                sportsFilterDataGrid.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Deletes a filter only when the sender is an Image whose DataContext is a Filter and the
        /// user confirms. Any other sender shows the Msg_11/Msg_02 notice.
        /// </summary>
        private void removeSingleFilterButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is Image && ((Image)sender).DataContext is Filter)
                {
                    // GetValueOrDefault maps a null result from the message window to false, so
                    // only an explicit Yes deletes.
                    if (this.mainWindow.AddMessageWindow(Strings.Strings.Msg_09, Strings.Strings.Msg_10, MessageBoxButtons.YesNo, "", "").GetValueOrDefault())
                    {
                        Filter selFilter = (Filter)((Image)sender).DataContext;
                        // The same filter object may be in up to three lists, and each list is
                        // checked and cleaned on its own.
                        if (wtFactory.UserOptions.Filters.Contains(selFilter))
                        {
                            wtFactory.UserOptions.Filters.Remove(selFilter);
                        }
                        if (wtFactory.UserOptions.MyFilters.Contains(selFilter))
                        {
                            wtFactory.UserOptions.MyFilters.Remove(selFilter);
                        }
                        if (wtFactory.UserOptions.Alerts.Contains(selFilter))
                        {
                            wtFactory.UserOptions.Alerts.Remove(selFilter);
                        }
                        // When no open tab is left, the filter named "Default" is taken from
                        // MyFilters and reopened, and the first tab is selected.
                        if (wtFactory.UserOptions.Filters.Count == 0)
                        {
                            wtFactory.UserOptions.Filters.Add(wtFactory.UserOptions.MyFilters.FirstOrDefault(l => l.Name == "Default"));
                            this.marketsTabControl.SelectedIndex = 0;
                        }
                        // Passes a snapshot list, so RefreshFilters does not get the live
                        // collection.
                        wtFactory.RefreshFilters(wtFactory.UserOptions.Filters.ToList());
                    }
                }
                else
                {
                    this.mainWindow.AddMessageWindow(OBRETIX.WPFApp.Strings.Strings.Msg_11, OBRETIX.WPFApp.Strings.Strings.Msg_02, MessageBoxButtons.OK, "", "");
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens every filter and alert selected in the two open grids, filters first and then
        /// alerts, each in grid selection order.
        /// </summary>
        private void openFilterButton_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                HideFilters();

                // With nothing selected in either grid, nothing is refreshed, but the open panel
                // is still closed below.
                if (openFiltersDataGrid.SelectedItems.Count > 0 || openAlertsDataGrid.SelectedItems.Count > 0)
                {
                    List<Filter> openItem = new List<Filter>();

                    foreach (Filter item in openFiltersDataGrid.SelectedItems)
                    {
                        openItem.Add(item);
                    }

                    foreach (Filter alertItem in openAlertsDataGrid.SelectedItems)
                    {
                        openItem.Add(alertItem);
                    }

                     // The combined list becomes the set of open tabs, and the first tab is then
                     // selected.
                     wtFactory.RefreshFilters(openItem);
                 
                    this.marketsTabControl.SelectedIndex = 0;
                }


                openSportFilterCheckBox.IsChecked = false;

            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opening the "open filters" panel closes the new-filter and new-alert modes, so at most
        /// one of the three check boxes stays ticked.
        /// </summary>
        private void openSportFilterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sportAlertCheckBox.IsChecked == true)
                {
                    sportAlertCheckBox.IsChecked = false;
                }

                if (sportFilterCheckBox.IsChecked == true)
                {
                    sportFilterCheckBox.IsChecked = false;
                }

                // Preselects in the two grids every filter now open in UserOptions.Filters, split
                // by IsAlert, so the panel starts with the current tabs marked.
                if (this.openFiltersDataGrid != null)
                {
                    foreach (Filter item in wtFactory.UserOptions.Filters.Where(l => l.IsAlert == false))
                    {
                        this.openFiltersDataGrid.SelectedItems.Add(item);
                    }
                }

                if (this.openAlertsDataGrid != null)
                {
                    foreach (Filter alertItem in wtFactory.UserOptions.Filters.Where(l => l.IsAlert == true))
                    {
                        this.openAlertsDataGrid.SelectedItems.Add(alertItem);
                    }
                }

                // After the grids are populated, every editing mode is cleared: the alert control
                // is hidden and reset, both edit flags are dropped, and the alert step panels are
                // hidden.
                HideFilters();
                sportFilterCheckBox.IsChecked = false;
                sportAlertCheckBox.IsChecked = false;
                ucAlerts.Visibility = Visibility.Collapsed;
                ((UCAlerts)this.ucAlerts.Content).ResetAlert();
                isEdit = false;
                isEditAlert = false;
                this.marketAlertGrid.Visibility = Visibility.Hidden;
                this.oddsAlertGrid.Visibility = Visibility.Hidden;
                this.triggerAlertGrid.Visibility = Visibility.Hidden;
                this.resumeAlertGrid.Visibility = Visibility.Hidden;

            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Starts a new filter. Mutual exclusion with the alert and open check boxes comes first,
        /// then the sport step is shown in grid column 0.
        /// </summary>
        private void sportFilterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sportAlertCheckBox.IsChecked == true)
                {
                    sportAlertCheckBox.IsChecked = false;
                }

                if (openSportFilterCheckBox.IsChecked == true)
                {
                    openSportFilterCheckBox.IsChecked = false;
                }

                HideFilters();
                this.sportsGrid.Visibility = Visibility.Visible;
                this.sportsGrid.SetValue(Grid.ColumnProperty, 0);
                openSportFilterCheckBox.IsChecked = false;
                sportAlertCheckBox.IsChecked = false;
                // The embedded alert control is collapsed and reset so a half-finished alert does
                // not stay behind.
                ucAlerts.Visibility = Visibility.Collapsed;
                ((UCAlerts)this.ucAlerts.Content).ResetAlert();
                competitinAlertGrid.Visibility = Visibility.Hidden;
                marketAlertGrid.Visibility = Visibility.Hidden;
                oddsAlertGrid.Visibility = Visibility.Hidden;
                triggerAlertGrid.Visibility = Visibility.Hidden;
                resumeAlertGrid.Visibility = Visibility.Hidden;

                // Resets the competition chips to only the placeholder, the same state
                // competitionsFilterDataGrid_SelectionChanged gives for an empty selection.
                marketSelections.Clear();
                marketSelections.Add(new EventType("-1000", OBRETIX.WPFApp.Strings.Strings.Home_57));
                if (this.selectedCompetitionsItemsControl != null)
                {
                    // The filter and alert chip lists are bound to the same marketSelections
                    // instance, so a change to it appears in both.
                    this.selectedCompetitionsItemsControl.ItemsSource = marketSelections;
                }

                if (this.selectedCompetitionsAlertItemsControl != null)
                {
                    this.selectedCompetitionsAlertItemsControl.ItemsSource = marketSelections;
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region Methods CONDITiONS Events
        /// <summary>
        /// UnselectAll empties the competitions grid. With no rows selected,
        /// competitionsFilterDataGrid_SelectionChanged puts back only the placeholder entry.
        /// </summary>
        private void clearAllButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();
                this.competitionsFilterDataGrid.UnselectAll();
                e.Handled = true;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region Methods @
        /// <summary>
        /// Hides the caption label covering the name box and moves the caret into the box.
        /// Focusable is set first because Focus has no effect on an element that cannot take focus.
        /// </summary>
        private void filterNameLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();
                filterNameLabel.Visibility = Visibility.Hidden;
                filterNameTextBlock.Focusable = true;
                filterNameTextBlock.Focus();
                // Keyboard.Focus is called as well as Focus, so the box gets keyboard focus and
                // not only logical focus.
                Keyboard.Focus(filterNameTextBlock);
                e.Handled = true;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the editor for the filter behind the clicked image, after closing popups and
        /// interface options.
        /// </summary>
        private void editFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideFilters();
                HideInterfaceOptions();
                if (sender is Image)
                {
                    if (((Image)sender).DataContext != null && ((Image)sender).DataContext is Filter)
                    {
                        Filter editingFilter = (Filter)((Image)sender).DataContext;
                        // The filter named "Default" cannot be edited; clicks on it do nothing.
                        // For any other filter only alerts open an editor, although editedFilter
                        // is set either way.
                        if (!editingFilter.Name.Equals("Default"))
                        {
                            editedFilter = editingFilter;

                            // The three alert step check boxes are cleared before any editor
                            // opens, so no earlier step stays expanded.
                            this.marketTypAlertCheckBox.IsChecked = false;
                            this.oddsAlertCheckBox.IsChecked = false;
                            this.triggerAlertCheckBox.IsChecked = false;

                            if (editedFilter.IsAlert)
                            {
                                // EventTypeId is compared as the string "1". Alerts of that type
                                // are edited in the embedded UCAlerts control. All other alerts go
                                // to this window's EditAlert.
                                if (editingFilter.EventTypeId == "1")
                                {
                                    // On both paths the control is made visible, switched to its
                                    // simple or advanced layout, given the alert and IsEdit =
                                    // true, and its sport grid is disabled so the sport cannot
                                    // change, all before EditAlert or EditAlertAdvanced runs. Only
                                    // the simple path calls ResetAlert first.
                                    if (editingFilter.IsSimpleAlert)
                                    {
                                        ucAlerts.Visibility = Visibility.Visible;
                                        ((UCAlerts)this.ucAlerts.Content).ResetAlert();
                                        ((UCAlerts)this.ucAlerts.Content).ShowAlertSimple();
                                        ((UCAlerts)this.ucAlerts.Content).AlertEdit = editingFilter;
                                        ((UCAlerts)this.ucAlerts.Content).IsEdit = true;
                                        ((UCAlerts)this.ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = false;


                                        ((UCAlerts)this.ucAlerts.Content).EditAlert();

                                    }
                                    else
                                    {
                                        ucAlerts.Visibility = Visibility.Visible;
                                        ((UCAlerts)this.ucAlerts.Content).ShowAlertAdvanced();
                                        ((UCAlerts)this.ucAlerts.Content).AlertEdit = editingFilter;
                                        ((UCAlerts)this.ucAlerts.Content).IsEdit = true;
                                        ((UCAlerts)this.ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = false;


                                        ((UCAlerts)this.ucAlerts.Content).EditAlertAdvanced();

                                    }


                                }
                                else
                                {
                                    EditAlert(editingFilter);
                                }
                            }
                        }
                    }
                }
                // Handled is set even when the filter is "Default" or not an alert, as long as
                // nothing threw.
                e.Handled = true;
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// HideFilters runs on every key press over the save button, but only Enter triggers
        /// SaveFilter.
        /// </summary>
        private void saveFilterButton_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                HideFilters();
                if (e.Key == Key.Enter)
                {
                    SaveFilter();
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same as saveFilterButton_KeyDown, but Enter triggers SaveAlert.
        /// </summary>
        private void saveAlertButton_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                HideFilters();
                if (e.Key == Key.Enter)
                {
                    SaveAlert();
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region Methods DRAG and DROP
        /// <summary>
        /// Starts a drag whenever the mouse moves over a tab with the left button down. The TabItem
        /// itself is the payload that TabItem_Drop reads back.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                TabItem tabItem = e.Source as TabItem;
                if (tabItem == null)
                    return;
                // DoDragDrop blocks until the drop ends or is cancelled.
                if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                    DragDrop.DoDragDrop(tabItem, tabItem, DragDropEffects.All);
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }


        /// <summary>
        /// Moves the dragged tab's Filter to the target tab's index in UserOptions.Filters. With
        /// [A,B,C,D], dropping A on C removes A to give [B,C,D] and inserts at 2 to give [B,C,A,D],
        /// so A lands after C. Dropping D on B gives [A,D,B,C], so D lands before B.
        /// </summary>
        private void TabItem_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                HideFilters();
                TabItem tabItemTarget = e.Source as TabItem;
                TabItem tabItemSource = e.Data.GetData(typeof(TabItem)) as TabItem;
                // Dropping a tab on itself changes nothing. A source or target that is not a
                // TabItem ends up null, and the resulting exception is logged.
                if (!tabItemTarget.Equals(tabItemSource))
                {
                    var tabControl = ToolBox.GetVisualParentByType(e.OriginalSource as UIElement, typeof(TabControl)) as TabControl;
                    var sourceIndex = wtFactory.UserOptions.Filters.IndexOf(tabItemSource.DataContext as Filter);
                    var targetIndex = wtFactory.UserOptions.Filters.IndexOf(tabItemTarget.DataContext as Filter);

                    Filter itemSource = tabItemSource.DataContext as Filter;

                    // The target index is read before the removal, which gives the after/before
                    // behaviour shown above.
                    wtFactory.UserOptions.Filters.Remove(itemSource);
                    wtFactory.UserOptions.Filters.Insert(targetIndex, itemSource);

                    // Every filter's first/last flags are recomputed from its new position. With a
                    // single filter, that filter gets both flags.
                    for (int i = 0; i < wtFactory.UserOptions.Filters.Count; i++)
                    {
                        wtFactory.UserOptions.Filters[i].IsFirstItem = false;
                        wtFactory.UserOptions.Filters[i].IsLastItem = false;
                        if (i == 0)
                        {
                            wtFactory.UserOptions.Filters[i].IsFirstItem = true;
                        }
                        if (i == wtFactory.UserOptions.Filters.Count - 1)
                        {
                            wtFactory.UserOptions.Filters[i].IsLastItem = true;
                        }
                    }
                    
                    // Setting -1 first forces a real selection change even when targetIndex
                    // already equals SelectedIndex. The tab at targetIndex now holds the moved
                    // filter, so that tab ends up selected.
                    marketsTabControl.SelectedIndex = -1;
                    marketsTabControl.SelectedIndex = targetIndex;
                }
            }
            catch (Exception ex)
            {
            	wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion
    }
}
