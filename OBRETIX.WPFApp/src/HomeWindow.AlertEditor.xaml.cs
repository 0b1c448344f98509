/*
 * Drives the home window's alert and filter editors. EditAlert clears the form and selects the
 * alert's sport in sportsFilterDataGrid, which raises SportsFilterDataGrid_SelectionChanged to
 * load that sport's competitions and market types. ToggleFilter then fills the alert form from the
 * Filter and keeps it in editFilter. SportFilterCheckBox_Checked resets the filter form to
 * defaults for the selected sport. The methods share window fields such as eventTypeId,
 * isEditAlert, editFilter and conditionsSelected, and each catches and logs its own exceptions
 * through wtFactory.Logger rather than letting them escape.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using OBRETIX.Core.TO;
using WT.Util;
using Condition = OBRETIX.Core.TO.Alerts.Condition;

namespace OBRETIX.WPFApp
{
    public partial class HomeWindow : BaseWindow
    {
        /// <summary>
        /// Opens an alert of a sport other than soccer in this window's alert editor: the form is
        /// emptied, the alert's sport selected and the alert loaded by ToggleFilter.
        /// </summary>
        private void EditAlert(Filter filter)
        {
            try
            {
                HideFilters();
                cleanAlerts();
                competitionsAlertDataGrid.UnselectAll();
                ucAlerts.Visibility = Visibility.Hidden;
                // FindIndex gives -1 when no event type has the alert's id, which clears the
                // selection; otherwise the change raises SportsFilterDataGrid_SelectionChanged,
                // which loads the sport's competitions and market types.
                sportsFilterDataGrid.SelectedIndex = wtFactory.EventTypes.ToList().FindIndex(x => x.Id == filter.EventTypeId);
                ToggleFilter(filter);
            }
            catch (Exception ex)
            {
                // The log entry is tagged with the type and method name, and the exception is not
                // rethrown, so the editor stays open in whatever partial state it reached.
                this.wtFactory.Logger.SetLogFunc($"{ MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString()} { MethodBase.GetCurrentMethod().Name.ToString()}", ex);
            }
        }

        /// <summary>
        /// Fills the alert form from filter and keeps it in editFilter; being async void, its try
        /// block is the only place its exceptions are handled.
        /// </summary>
        private async void ToggleFilter(Filter filter)
        {

            try
            {
                isEditAlert = true;

                marketAlertGrid.Visibility = Visibility.Visible;
                oddsAlertGrid.Visibility = Visibility.Visible;
                triggerAlertGrid.Visibility = Visibility.Visible;
                resumeAlertGrid.Visibility = Visibility.Visible;
                this.sportsNameAlertTextBlock.Text = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(filter.EventTypeName);


                competitionsAlertDataGrid.ItemsSource = await wtFactory.GetCompetitions(filter.EventTypeId);
                if (filter.Competitions.Count > 0)
                {
                    foreach (EventType eventType in filter.Competitions)
                    {
                        // Competitions are matched by Name against the freshly loaded grid items,
                        // so a saved competition is reselected even when it is a different object;
                        // every grid item with an equal name gets selected.
                        foreach (EventType eType in competitionsAlertDataGrid.Items)
                        {
                            if (eType.Name == eventType.Name)
                            {
                                competitionsAlertDataGrid.SelectedItems.Add(eType);
                            }
                        }


                    }
                }

                eventTypeId = filter.EventTypeId;

                // A new collection is built, so conditions added or removed in the editor do not
                // change the filter.Conditions collection itself; the Condition objects are still
                // shared.
                conditionsSelected = new ObservableCollection<Condition>();
                foreach(var cond in filter.Conditions)
                {
                    conditionsSelected.Add(cond);
                }
                // conditionId starts at the number of copied conditions, e.g. 3 for an alert with
                // three conditions.
                conditionId = conditionsSelected.Count;
                conditionsAlertItemsControl.ItemsSource = conditionsSelected;
                alertNameTextBlock.Text = filter.Name;
                alertNameLabel.Visibility = Visibility.Hidden;
                editFilter = filter;




            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc($"{ MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString()} { MethodBase.GetCurrentMethod().Name.ToString()}", ex);

            }
        }

        private async void SportsFilterDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                HideFilters();
                // A null selection, as after SelectedIndex -1, skips both the scrolling and the
                // loading.
                if((EventType)sportsFilterDataGrid.SelectedItem != null)
                sportsFilterDataGrid.ScrollIntoView(sportsFilterDataGrid.SelectedItem);
                EventType sport = (EventType)sportsFilterDataGrid.SelectedItem;
                if (sport != null)
                {
                    // Both competition grids are given the same list instance.
                    competitionsFilterDataGrid.ItemsSource = competitionsAlertDataGrid.ItemsSource = await wtFactory.GetCompetitions(sport.Id);
                    marketTypesAlertDataGrid.ItemsSource = await wtFactory.GetMarketTypes(sport.Id);
                }

            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc($"{ MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString()} { MethodBase.GetCurrentMethod().Name.ToString()}", ex);
            }
        }

        private async void SportFilterCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                HideFilters();
                filterNameTextBlock.Text = string.Empty;
                filterNameLabel.Visibility = Visibility.Visible;

                // The selection list is reset to a single entry with id "-1000", shown with the
                // Home_57 text.
                this.marketSelections.Clear();

                this.marketSelections.Add(new EventType("-1000", Strings.Strings.Home_57));
                // Each items control is bound only when it is not null.
                if (selectedCompetitionsItemsControl != null)
                    selectedCompetitionsItemsControl.ItemsSource = marketSelections;
                if (selectedCompetitionsAlertItemsControl != null)
                    selectedCompetitionsAlertItemsControl.ItemsSource = marketSelections;
                EventType selectedItem = (EventType)sportsFilterDataGrid.SelectedItem;
                if (selectedItem != null)
                {
                    if (sportFilterCheckBox.IsChecked.GetValueOrDefault())
                    {
                        moreGrid.Visibility = Visibility.Visible;
                        yourSelectionGrid.Visibility = Visibility.Visible;

                        // Sliders are reset to the full range; slValueMax.Maximum must be a valid
                        // index into MatchedRangeValues, otherwise ElementAt throws and the catch
                        // below logs the exception.
                        slValueMin.Value = 0.0;
                        slValueMax.Value = slValueMax.Maximum;

                        this.sportsNameTextBlock.Text = ((EventType)sportsFilterDataGrid.SelectedItem).Name;
                        this.marketsTextBlock.Text = Strings.Strings.Home_372;
                        this.orderTextBlock.Text = Strings.Strings.Home_370;
                        this.matchRangeTextBlockMin.Text = $"{Strings.Strings.Home_27}   {Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(slValueMin.Value))}";
                        this.matchRangeTextBlockMax.Text = $"{Strings.Strings.Home_28}   {Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(slValueMax.Value))}";


                        eventTypeId = selectedItem.Id;
                        allMarketsButton.IsChecked = true;
                        // Overwrites the text set above so the upper bound shows only its label,
                        // with an infinity sign beside it, marking the full range as unbounded.
                        matchRangeTextBlockMax.Text = $"{Strings.Strings.Home_28}   ";
                        matchRangeTextBlockMaxInfin.Visibility = Visibility.Visible;
                        matchRangeTextBlockMaxInfin.Text = "∞";



                        // Clears the alert-edit flag that ToggleFilter sets.
                        isEditAlert = false;


                    }
                    // isEdit is a separate flag from isEditAlert; when it is set, editFilter must
                    // be non-null for its name to be restored.
                    if (isEdit)
                    {
                        filterNameLabel.Visibility = Visibility.Visible;
                        filterNameTextBlock.Text = editFilter.Name;
                    }


                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc($"{ MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString()} { MethodBase.GetCurrentMethod().Name.ToString()}", ex);
            }
        }
    }
}
