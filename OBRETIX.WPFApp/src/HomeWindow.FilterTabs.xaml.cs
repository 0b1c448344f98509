/*
 * Drives the filter tabs of the home window: it steps through the highlighted markets, sorts the
 * markets grid, edits and saves filters and alerts, refreshes a filter's markets and positions the
 * window while it is dragged. Two pieces of state link the handlers. editedFilter is set from the
 * selected tab by editFilterTab_MouseLeftButtonDown and then read by SaveFilter. sortingTimer.Tag
 * carries the sorted grid from marketsDataGrid_Sorting to sortingTimer_Tick. Most handlers first
 * close open pop-ups through HideInterfaceOptions or the lighter HideFilters, and most catch any
 * exception and log it to wtFactory.Logger instead of letting it escape the UI event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OBRETIX.Core.TO;
using System.Linq;
using OBRETIX.BetfairAPI.TO;
using WT.Util;
using OBRETIX.WPFApp.Util;
using OBRETIX.WPFApp.UserControls;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Reflection;
using OBRETIX.WPFApp.Properties;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Lógica interna para HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow : BaseWindow
    {
        /// <summary>
        /// Filter picked from the selected tab when editing starts. SaveFilter overwrites its
        /// fields when saving an edit, and takes its sport when no sport row is selected.
        /// </summary>
        private Filter editedFilter;
        /// <summary>
        /// When true, SaveFilter updates editedFilter in place instead of adding a new filter.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Backing field for IsSnap. Nothing in these handlers reads it.
        /// </summary>
        private bool isSnap = true;
        /// <summary>
        /// When false, the next left click released on the search box is swallowed and the flag
        /// goes back to true, so only that one click is suppressed.
        /// </summary>
        private bool showContextSearchBox = true;

        #region Interface Options

        /// <summary>
        /// Moves the highlight to the previous highlighted market. The current market is the one
        /// whose ZindexMarketsHighlighted is 1. If no market has that value, nothing changes.
        /// </summary>
        private void btnLess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HideInterfaceOptions();

                MarketInfo currentMarket = wtFactory.HighlightMarkets.FirstOrDefault(l => l.ZindexMarketsHighlighted == 1);

                if (currentMarket != null)
                {
                    int index = wtFactory.HighlightMarkets.IndexOf(currentMarket);

                    // Clamps at the first entry. For example, index 2 becomes 1, while index 0
                    // stays 0, so that market is cleared and then marked again.
                    index = index - 1 < 0 ? index : index - 1;

                    currentMarket.ZindexMarketsHighlighted = 0;

                    wtFactory.HighlightMarkets[index].ZindexMarketsHighlighted = 1;

                    // The user control is rebuilt with the new index rather than updated in place,
                    // so it redraws starting from that market.
                    this.ucHighligthedMarkets.Content = new HighlightMarketsUserControl(this.wtFactory, this.mainWindow, index);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the declaring class and method name and then swallows
                // it, so a failing click never crashes the window. The same pattern closes the
                // other handlers.
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves the highlight to the next highlighted market. It stops at the last entry and never
        /// goes past position 4, which allows at most five positions.
        /// </summary>
        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HideInterfaceOptions();

                MarketInfo currentMarket = wtFactory.HighlightMarkets.FirstOrDefault(l => l.ZindexMarketsHighlighted == 1);

                if (currentMarket != null)
                {
                    int index = wtFactory.HighlightMarkets.IndexOf(currentMarket);

                    // For example, with 10 markets index 4 stays 4, and with 3 markets index 2
                    // stays 2. Otherwise the index goes up by one.
                    index = index + 1 <= 4 && index + 1 < wtFactory.HighlightMarkets.Count ? index + 1 : index;

                    currentMarket.ZindexMarketsHighlighted = 0;

                    wtFactory.HighlightMarkets[index].ZindexMarketsHighlighted = 1;

                    this.ucHighligthedMarkets.Content = new HighlightMarketsUserControl(this.wtFactory, this.mainWindow, index);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Runs once after a sort: it switches the timer off and then marks as Visible every market
        /// whose row container is on screen.
        /// </summary>
        private void sortingTimer_Tick(object sender, EventArgs e)
        {
            sortingTimer.IsEnabled = false;
            // The grid was stored in Tag by marketsDataGrid_Sorting before the timer was enabled.
            System.Windows.Controls.DataGrid dg = (System.Windows.Controls.DataGrid)sortingTimer.Tag;
            foreach (object item in dg.Items)
            {
                // Rows that are virtualised have no container, so ContainerFromItem yields null
                // and they are skipped. This pass only sets Visible to true and never sets it back
                // to false.
                if (dg.ItemContainerGenerator.ContainerFromItem(item) is DependencyObject dependencyObject && IsUserVisible(dependencyObject as FrameworkElement, dg))
                {
                    ((MarketInfo)item).Visible = true;
                }
            }
        }

        #endregion


        /// <summary>
        /// Opens the editor for the filter on the selected tab. Only alert filters whose name is
        /// not "Default" open an editor. Any other tab only has the three alert check boxes
        /// cleared.
        /// </summary>
        private void editFilterTab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideInterfaceOptions();

                // If no tab is selected, editedFilter becomes null, the Name access below throws,
                // and the catch logs the exception.
                this.editedFilter = (Filter)marketsTabControl.SelectedItem;

                marketTypAlertCheckBox.IsChecked = false;
                oddsAlertCheckBox.IsChecked = false;
                triggerAlertCheckBox.IsChecked = false;

                if (!editedFilter.Name.Equals("Default") && editedFilter.IsAlert)
                {
                    // Filters with EventTypeId "1" are edited in the UCAlerts panel, in either the
                    // simple or the advanced form. Every other event type goes through EditAlert.
                    if (editedFilter.EventTypeId == "1")
                    {
                        if (editedFilter.IsSimpleAlert)
                        {
                            // On the simple path the panel is reset first. AlertEdit and IsEdit
                            // are set before EditAlert runs, and the sports grid is disabled so
                            // the sport cannot be changed during the edit.
                            this.ucAlerts.Visibility = System.Windows.Visibility.Visible;

                            ((UCAlerts)ucAlerts.Content).ResetAlert();

                            ((UCAlerts)ucAlerts.Content).ShowAlertSimple();

                            ((UCAlerts)ucAlerts.Content).AlertEdit = this.editedFilter;

                            ((UCAlerts)ucAlerts.Content).IsEdit = true;

                            ((UCAlerts)ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = false;

                            ((UCAlerts)ucAlerts.Content).EditAlert();
                        }
                        else
                        {

                            // The advanced path follows the same order but does not call
                            // ResetAlert before showing the panel.
                            this.ucAlerts.Visibility = System.Windows.Visibility.Visible;

                            ((UCAlerts)ucAlerts.Content).ShowAlertAdvanced();

                            ((UCAlerts)ucAlerts.Content).AlertEdit = this.editedFilter;

                            ((UCAlerts)ucAlerts.Content).IsEdit = true;

                            ((UCAlerts)ucAlerts.Content).UcSports.sportsFilterDataGrid.IsEnabled = false;

                            ((UCAlerts)ucAlerts.Content).EditAlertAdvanced();
                        }
                    }
                    else
                    {
                        EditAlert(this.editedFilter);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Arms sortingTimer so the visible rows are marked after the grid re-sorts. It also
        /// replaces the default sort for the columns shown at positions 6 and 7.
        /// </summary>
        private void marketsDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideInterfaceOptions();

                System.Windows.Controls.DataGrid dg = (System.Windows.Controls.DataGrid)sender;

				// Tag must be set before IsEnabled so the tick finds the grid.
				sortingTimer.Tag = dg;
				sortingTimer.IsEnabled = true;

				var column = e.Column;

				// DisplayIndex is the column's current on-screen position, so a column the user
				// drags to position 6 or 7 gets this custom sort.
				if (column.DisplayIndex == 6 || column.DisplayIndex == 7)
				{
					// Handled stops the DataGrid's own single-column sort, which would otherwise
					// replace the sort descriptions added below.
					e.Handled = true;

					var dataView = CollectionViewSource.GetDefaultView(dg.ItemsSource);

					dataView.SortDescriptions.Clear();

					// The column at position 7 sorts on HasBroadcastList and the one at position 6
					// sorts on its SortMemberPath, both descending. Ties then fall back to
					// StartDateText ascending. Every click gives the same order, because the
					// direction is not toggled.
					dataView.SortDescriptions.Add(new SortDescription(e.Column.DisplayIndex == 7 ? "HasBroadcastList" : column.SortMemberPath, ListSortDirection.Descending));
					dataView.SortDescriptions.Add(new SortDescription("StartDateText", ListSortDirection.Ascending));

					dataView.Refresh();
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// Shows the loading overlay, refreshes the markets of the filter bound to the clicked
		/// image, and hides the overlay again. The overlay calls sit outside the try block, so the
		/// overlay is hidden even when the refresh throws and the exception is logged.
		/// </summary>
		private async void refreshMarkets_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();
    
            try
            {
                HideInterfaceOptions();

                // Only an Image whose DataContext is a Filter triggers a refresh. Any other sender
                // leaves the overlay to flash briefly.
                if (sender is Image image && image.DataContext != null && image.DataContext is Filter)
                {
                    Filter fil = ((Filter)image.DataContext);

                    if (fil.IsAlert)
                    {
                        // Alert filters are not fetched again. Only their closed markets are
                        // dropped, and ToList takes a snapshot first because removing from the
                        // collection while enumerating it would throw.
                        foreach (MarketInfo market in fil.Markets.Where(l => l.Status == MarketStatus.CLOSED).ToList())
                        {
                            fil.Markets.Remove(market);
                        }
                    }
                    else
                    {
                        // Regular filters are emptied and fetched again with the same number of
                        // markets. The await keeps the overlay visible until the fetch finishes.
                        wtFactory.RemoveFilterMarkets(fil);
                        await wtFactory.RefreshFilter(fil, fil.NumMarkets);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Works with showContextSearchBox: when the flag is false, this release is marked handled,
        /// and the flag is then set to true again.
        /// </summary>
        private void searchTextBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!showContextSearchBox)
                {
                    e.Handled = true;
                }

                showContextSearchBox = true;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Records that the home window is no longer open in the user options and brings back the
        /// main window's button for reopening it.
        /// </summary>
        public void closeWindow()
        {
            try
            {
                wtFactory.UserOptions.IsOpenHomeWindow = false;

                mainWindow.ShowButtonHomeWindow();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Drags the window so the grab point oPoint stays under the mouse and adds the main
        /// window's width to Left. For example, with the mouse at screen point (500, 300), oPoint
        /// at (20, 10) and a main window 400 wide, the window lands at Left 880 and Top 290.
        /// </summary>
        public void MoveWindow(Point oPoint)
        {
            try
            {
                // get the current mouse position on the screen
                Point movePoint = this.PointToScreen(Mouse.GetPosition(this));

                // determine the new top left corner of the window 
                double x = movePoint.X - oPoint.X;
                double y = movePoint.Y - oPoint.Y;

                // move window
                this.Left = x + mainWindow.ActualWidth;
                this.Top = y;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same drag as MoveWindow but shifted by only 1 pixel horizontally. With the same numbers
        /// as above, Left becomes 481 and Top 290.
        /// </summary>
        public void MoveWindowAlone(Point oPoint)
        {
            try
            {
                // get the current mouse position on the screen
                Point movePoint = this.PointToScreen(Mouse.GetPosition(this));

                // determine the new top left corner of the window 
                double x = movePoint.X - oPoint.X;
                double y = movePoint.Y - oPoint.Y;

                // move window
                this.Left = x + 1;
                this.Top = y;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public bool IsSnap
        {
            get { return isSnap; }
            set { isSnap = value; }
        }

        /// <summary>
        /// Exposes the alerts host control. Its Content is cast to UCAlerts throughout these
        /// handlers.
        /// </summary>
        public System.Windows.Controls.UserControl UcAlerts
        {
            get { return ucAlerts; }
            set { ucAlerts = value; }
        }

        /// <summary>
        /// Closes every open pop-up and half-finished panel before another action takes over. Most
        /// handlers call it first.
        /// </summary>
        public void HideInterfaceOptions()
        {
            try
            {
                if (interfacePopup.IsOpen)
                {
                    interfacePopup.IsOpen = false;

                    // Closing the interface pop-up also clears the selection in the markets grid
                    // found inside filterContentControl.
                    FindVisualChild<System.Windows.Controls.DataGrid>(filterContentControl, "marketsDataGrid").UnselectAll();
                }

                if (sportFilterCheckBox.IsChecked.GetValueOrDefault())
                {
                    // The sport filter panel is closed only if at least one of its step grids is
                    // hidden. Closing it also hides the alert step grids and calls cleanAlerts.
                    if (competitinGrid.Visibility == Visibility.Hidden || marketGrid.Visibility == Visibility.Hidden || oddsGrid.Visibility == Visibility.Hidden || moreGrid.Visibility == Visibility.Hidden || yourSelectionGrid.Visibility == Visibility.Hidden)
                    {
                        sportFilterCheckBox.IsChecked = false;

                        this.competitinAlertGrid.Visibility = Visibility.Hidden;
                        this.marketAlertGrid.Visibility = Visibility.Hidden;
                        this.oddsAlertGrid.Visibility = Visibility.Hidden;
                        this.triggerAlertGrid.Visibility = Visibility.Hidden;

                        cleanAlerts();
                    }
                }

                if (openSportFilterCheckBox.IsChecked.GetValueOrDefault())
                {
                    openSportFilterCheckBox.IsChecked = false;
                }

                if (sportAlertCheckBox.IsChecked.GetValueOrDefault())
                {
                    // The sport alert panel follows the same rule with its own step grids. Only
                    // the competition alert grid is hidden here explicitly.
                    if (marketAlertGrid.Visibility == Visibility.Hidden || oddsAlertGrid.Visibility == Visibility.Hidden || triggerAlertGrid.Visibility == Visibility.Hidden || resumeAlertGrid.Visibility == Visibility.Hidden)
                    {
                        this.sportAlertCheckBox.IsChecked = false;

                        this.competitinAlertGrid.Visibility = Visibility.Hidden;

                        cleanAlerts();
                    }
                }

                // The alerts panel is collapsed and its state reset whenever it holds content,
                // even if it was not visible.
                if (ucAlerts.Content != null)
                {
                    this.ucAlerts.Visibility = System.Windows.Visibility.Collapsed;

                    ((UCAlerts)ucAlerts.Content).ResetAlert();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closes only the interface pop-up and clears the grid selection. The filter editing
        /// controls use it so an open filter panel stays in place.
        /// </summary>
        public void HideFilters()
        {
            try
            {

                if (interfacePopup.IsOpen)
                {
                    interfacePopup.IsOpen = false;

                    FindVisualChild<System.Windows.Controls.DataGrid>(filterContentControl, "marketsDataGrid").UnselectAll();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Rebuilds the highlighted markets control starting from the first market, but only when
        /// the user options say it is visible. Otherwise the current content is left as it is.
        /// </summary>
        public void ChangeStateHighlightedMarkets()
        {
            try
            {
                if (wtFactory.UserOptions.IsHighlightMarketsVisible)
                {
                    this.ucHighligthedMarkets.Content = new HighlightMarketsUserControl(this.wtFactory, this.mainWindow, 0);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Set to false by other code to swallow the next click on the search box, as handled in
        /// searchTextBox_MouseLeftButtonUp.
        /// </summary>
        public bool ShowContextSearchBox
        {
            get { return showContextSearchBox; }
            set { showContextSearchBox = value; }
        }

        /// <summary>
        /// Walks the visual tree depth first and returns the first TextBlock found, checking each
        /// child before its descendants. It returns null when the subtree contains none.
        /// </summary>
        private static TextBlock GetTextBlock(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dep, i);

                if (child != null && child is TextBlock)
                {
                    return child as TextBlock;
                }

                var match = GetTextBlock(child);

                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        #region Private Functions

        /// <summary>
        /// Returns the filter editor to an empty state: no name, hidden step grids, full matched
        /// range, no sport selected and the sport filter panel closed.
        /// </summary>
        private void ResetFilterWindows()
        {
            try
            {
                this.filterNameTextBlock.Text = string.Empty;

                //Default Window
                this.sportsGrid.Visibility = System.Windows.Visibility.Hidden;
                this.competitinGrid.Visibility = System.Windows.Visibility.Hidden;
                this.marketGrid.Visibility = System.Windows.Visibility.Hidden;
                this.oddsGrid.Visibility = System.Windows.Visibility.Hidden;
                this.moreGrid.Visibility = System.Windows.Visibility.Hidden;
                this.yourSelectionGrid.Visibility = System.Windows.Visibility.Hidden;

                this.filterNameTextBlock.Text = string.Empty;
                filterNameLabel.Visibility = Visibility.Visible;

                // Setting the upper slider to its Maximum is what slValueMin_ValueChanged treats
                // as no upper limit, which it displays with the infinity marker.
                this.slValueMin.Value = 0;
                this.slValueMax.Value = this.slValueMax.Maximum;
                this.sportsFilterDataGrid.SelectedIndex = -1;
                this.sportFilterCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds a Filter from the editor controls. It then either copies the values into
        /// editedFilter when isEdit is true, or adds the filter as a new one at the top of
        /// MyFilters.
        /// </summary>
        private void SaveFilter()
        {
            try
            {
                int pos = this.marketsTabControl.SelectedIndex;

                // List index 0 maps to ALL and 1 maps to TRADED. Any other index, including -1 for
                // no selection, maps to UNTRADED.
                OddsVisibility oddsVisibility = oddsVisibilityListBox.SelectedIndex == 0 ? OddsVisibility.ALL : oddsVisibilityListBox.SelectedIndex == 1 ? OddsVisibility.TRADED : OddsVisibility.UNTRADED;
                // IsChecked.Value throws if a toggle is in the indeterminate state, and the catch
                // then logs the exception.
                MarketVisibility defaultVisibility = allMarketsButton.IsChecked.Value ? MarketVisibility.ALL : inPlayButton.IsChecked.Value ? MarketVisibility.INPLAY : MarketVisibility.NOTINPLAY;

                // The lower bound is looked up in MatchedRangeValues at the slider position. The
                // upper bound is always double.MaxValue, whatever position the upper slider has.
                MatchedRange matchedRange = new MatchedRange(Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(slValueMin.Value)), double.MaxValue);

                // With no sport selected, the sport of editedFilter is reused.
                Filter filterObj = new Filter(filterNameTextBlock.Text, (EventType)sportsFilterDataGrid.SelectedItem == null ? editedFilter.EventType : (EventType)sportsFilterDataGrid.SelectedItem, competitionsFilterDataGrid.SelectedItems.Cast<EventType>().ToList(), "MATCH_ODDS", 0, 1, 2, oddsVisibility, matchedRange, defaultVisibility, false, false, false, volumeOrderButton.IsChecked.Value);

                // The name check comes after the filter is built, so an invalid name costs only
                // this object.
                filterObj.IsEditable = false;

                // Names shorter than three characters are rejected with a message. For example,
                // "ab" fails and "abc" passes.
                if (filterObj.Name.Length < 3)
                {
                    mainWindow.AddMessageWindow(Strings.Strings.Msg_01, Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);

                    return;
                }

                if (isEdit)
                {
                    editedFilter.Name = filterObj.Name;
                    editedFilter.EventType = filterObj.EventType;
                    editedFilter.Competitions = filterObj.Competitions;
                    editedFilter.MarketType = filterObj.MarketType;
                    editedFilter.IndexOdd1 = filterObj.IndexOdd1;
                    editedFilter.IndexOdd2 = filterObj.IndexOdd2;
                    editedFilter.IndexOdd3 = filterObj.IndexOdd3;
                    editedFilter.OddsVisibility = filterObj.OddsVisibility;
                    editedFilter.MatchedRange = filterObj.MatchedRange;
                    editedFilter.MarketVisibility = filterObj.MarketVisibility;

                    // Clearing the tab selection and then selecting pos again raises a selection
                    // change, so the tab shows the edited values.
                    this.marketsTabControl.SelectedIndex = -1;
                    this.marketsTabControl.SelectedIndex = pos;

                    this.ResetFilterWindows();

                    //Reset Edit
                    this.isEdit = false;
                }
                else
                {
                    // A new name must not match any filter in MyFilters or any alert in Alerts.
                    // The comparison is exact and case-sensitive.
                    if (wtFactory.UserOptions.MyFilters.Count(l => l.Name == filterObj.Name) > 0 || wtFactory.UserOptions.Alerts.Count(l => l.Name == filterObj.Name) > 0)
                    {
                        mainWindow.AddMessageWindow(Strings.Strings.Msg_03, Strings.Strings.Msg_08, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    }
                    else
                    {
                        // The new filter goes to position 0 so it becomes the first tab, which is
                        // selected below.
                        wtFactory.UserOptions.MyFilters.Insert(0, filterObj);
                        this.ResetFilterWindows();
                        this.openFiltersDataGrid.SelectedItems.Add(filterObj);

                        List<Filter> filterObjList = new List<Filter>();

                        filterObjList.Add(filterObj);
                        // The refresh list holds the new filter followed by every entry of
                        // UserOptions.Filters.
                        filterObjList.AddRange(wtFactory.UserOptions.Filters);

                        wtFactory.RefreshFilters(filterObjList);
                        this.marketsTabControl.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        #endregion


		/// <summary>
		/// Toggles the selection of the clicked competition row, so a plain click adds or removes
		/// one competition without Ctrl.
		/// </summary>
		private void competitionsFilterDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                DataGridRow row = ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;

                if (row != null)
                {
                    // Handled stops the DataGrid's default click handling, which would otherwise
                    // replace the whole selection with this row.
                    row.IsSelected = !row.IsSelected;

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

		/// <summary>
		/// The three market visibility toggles share this label update. All markets takes priority
		/// over in-play, and anything else shows the not-in-play text.
		/// </summary>
		private void allMarketsButton_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks matter because Checked can fire while the XAML is still loading,
            // before marketsTextBlock is assigned.
            if (marketsTextBlock != null && marketsTextBlock.Text != null)
                marketsTextBlock.Text = this.allMarketsButton.IsChecked.Value ? Strings.Strings.Home_372 : this.inPlayButton.IsChecked.Value ? Strings.Strings.Home_25 : Strings.Strings.Home_24;
        }

        private void goingAliveButton_Checked(object sender, RoutedEventArgs e)
        {
            if (marketsTextBlock != null && marketsTextBlock.Text != null)
                marketsTextBlock.Text = this.allMarketsButton.IsChecked.Value ? Strings.Strings.Home_372 : this.inPlayButton.IsChecked.Value ? Strings.Strings.Home_25 : Strings.Strings.Home_24;
        }

        private void inPlayButton_Checked(object sender, RoutedEventArgs e)
        {
            if (marketsTextBlock != null && marketsTextBlock.Text != null)
                marketsTextBlock.Text = this.allMarketsButton.IsChecked.Value ? Strings.Strings.Home_372 : this.inPlayButton.IsChecked.Value ? Strings.Strings.Home_25 : Strings.Strings.Home_24;
        }

        /// <summary>
        /// Closes the interface pop-up when the toggle is cleared.
        /// </summary>
        private void allMarketsButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                this.allMarketsButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void goingAliveButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                this.goingAliveButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void inPlayButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                this.inPlayButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Shows the date text while the date toggle is checked and the volume text otherwise. The
        /// volume toggle uses the same rule.
        /// </summary>
        private void dateOrderButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.orderTextBlock != null && this.orderTextBlock.Text != null)
                this.orderTextBlock.Text = this.dateOrderButton.IsChecked.Value ? Strings.Strings.Home_370 : Strings.Strings.Home_371;
        }

        private void dateOrderButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                this.dateOrderButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void volumeOrderButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.orderTextBlock != null && this.orderTextBlock.Text != null)
                this.orderTextBlock.Text = this.dateOrderButton.IsChecked.Value ? Strings.Strings.Home_370 : Strings.Strings.Home_371;
        }

        private void volumeOrderButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //Disable Interface Options
                HideFilters();

                this.volumeOrderButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Refreshes the matched range labels from the slider positions. Each position is an index
        /// into MatchedRangeValues.
        /// </summary>
        private void slValueMin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even one.
                // For example, 2.5 gives index 2 and 3.5 gives index 4.
                int index = Convert.ToInt32(this.slValueMin.Value);

                if (this.sValueMinTextBlock != null)
                    this.sValueMinTextBlock.Text = Util.Util.MatchedRangeValues.ElementAt(index) + "";

                if (this.matchRangeTextBlockMin != null && this.matchRangeTextBlockMax != null)
                {
                    this.matchRangeTextBlockMin.Text = string.Format("{0}   {1}", Strings.Strings.Home_27, Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(this.slValueMin.Value)).ToString("N0"));

                    // Below its Maximum, the upper slider shows its own value. At Maximum, the
                    // label shows only its caption and the infinity marker.
                    if (this.slValueMax.Value != this.slValueMax.Maximum)
                    {
                        this.matchRangeTextBlockMaxInfin.Visibility = Visibility.Hidden;
                        this.matchRangeTextBlockMax.Text = string.Format("{0}   {1}", Strings.Strings.Home_28, Util.Util.MatchedRangeValues.ElementAt(Convert.ToInt32(this.slValueMax.Value)).ToString("N0"));
                    }
                    else
                    {
                        this.matchRangeTextBlockMaxInfin.Visibility = Visibility.Visible;
                        this.matchRangeTextBlockMax.Text = string.Format("{0}   ", Strings.Strings.Home_28);
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
