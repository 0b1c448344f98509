/*
 * Drives the home window's markets grid: a click on a market row brings forward a window already
 * showing that market or event, or else opens a new one in the user's chosen interface. A
 * right-click, or a click routed through dataGridPopup_MouseLeftButtonDown, selects the row and
 * opens interfacePopup, whose list is filled asynchronously with the event's sub-markets; choosing
 * one in marketTypeListBox_SelectionChanged opens or activates a window for that sub-market. Tab
 * changes make the chosen tab currentFilter, restyle the tabs, refresh its markets and set up the
 * grid, and scroll changes flag rows the user has seen. The handlers share currentFilter,
 * interfacePopup, marketTypeListBox and the loadingGrid/loadingGif overlay, and the sub-market
 * selection relies on the popup handlers having selected the grid row first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using OBRETIX.BetfairAPI.TO;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;

using static System.Convert;

namespace OBRETIX.WPFApp
{
	public partial class HomeWindow : BaseWindow
    {
		/// <summary>
		/// Left click on a market cell. A search filter always opens the markets window for the
		/// event. Otherwise a closed market only gets a message, and an open one is looked up in
		/// existing windows before a new window is opened. Exceptions are logged and the event is
		/// then left unhandled.
		/// </summary>
		private void dataGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
                HideInterfaceOptions();

				if ((sender as DataGridCell).DataContext != null && (sender as DataGridCell).DataContext is MarketInfo)
				{
					var market = (MarketInfo)(sender as DataGridCell).DataContext;

					if (market != null)
					{
                        // This branch comes before the status check, so from a search tab even a
                        // closed market opens its event's markets window.
                        if (currentFilter.IsSearchFilter)
						{
							mainWindow.OpenMarketsWindow(market.EventId, market.BFDate, true, null);
						}
						else if (market.Status != MarketStatus.CLOSED)
						{
                            // The order of these checks sets priority: if a market is shown in
                            // both a grid and a ladder window, the grid window is the one brought
                            // forward.
                            if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
							{
								var gw = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
								// The state is set back to Normal before Activate so the found
								// window is shown on screen, not only focused while still
								// minimized.
								if (gw.WindowState == WindowState.Minimized) gw.WindowState = WindowState.Normal;
								gw.Activate();
							}
							else if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
							{
								var lw = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
								if (lw.WindowState == WindowState.Minimized) lw.WindowState = WindowState.Normal;
								lw.Activate();
							}
							else if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
                            {
                                var mw = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
                                if (mw.WindowState == WindowState.Minimized) mw.WindowState = WindowState.Normal;
                                mw.Activate();
                            }
                            else if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).Count() > 0)
							{
								var cw = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == market.Id).FirstOrDefault();
								if (cw.WindowState == WindowState.Minimized) cw.WindowState = WindowState.Normal;
								cw.Activate();
							}
							else if (mainWindow.MarketsWindows.Where(l => l.EventId == market.EventId).Count() > 0)
							{
								var mw = mainWindow.MarketsWindows.Where(l => l.EventId == market.EventId).FirstOrDefault();
								if (mw.WindowState == WindowState.Minimized) mw.WindowState = WindowState.Normal;
								mw.Activate();
							}
							else
							{
								// No window shows this market yet, so one is opened according to
								// the user's interface option; an enum value not listed here opens
								// nothing.
								switch (wtFactory.UserOptions.InterfaceSelected)
								{
									case InterfacesEnum.Ladder:
										mainWindow.OpenLadderWindow(market.Id, true, null);
										break;
									case InterfacesEnum.Grid:
										mainWindow.OpenGridWindow(market.Id, true, null);
										break;
									case InterfacesEnum.Markets:
										mainWindow.OpenMarketsWindow(market.EventId, market.BFDate, true, null);
										break;
									case InterfacesEnum.MULTIBET:
										mainWindow.OpenMultiBetWindow(market.Id, true, null);
										break;
									case InterfacesEnum.CHART:
										mainWindow.OpenChartWindow(market.Id, true, null);
										break;
								}
							}

							e.Handled = true;
						}
						else
							mainWindow.AddMessageWindow(Strings.Strings.Home_65, Strings.Strings.Home_66, System.Windows.Forms.MessageBoxButtons.OK);
					}
				}

				// Reached on every path that does not throw, including cells whose DataContext is
				// not a MarketInfo, so the click never continues to handlers that ignore handled
				// events.
				e.Handled = true;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// Right click on a row: selects only that row, opens the interface popup beside it and
		/// loads the event's sub-markets into marketTypeListBox, which
		/// marketTypeListBox_SelectionChanged later reads together with the grid's selected row.
		/// </summary>
		private async void dataGridCell_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var dgSender = (sender as FrameworkElement).GetVisualParentByType(typeof(DataGrid)) as DataGrid;

				if (dgSender != null)
				{
					var currentRow = (e.OriginalSource as FrameworkElement).GetVisualParentByType(typeof(DataGridRow)) as DataGridRow;

					if (currentRow != null)
					{
						// Clearing SelectedItem first leaves the clicked row as the only
						// selection, which the sub-market handler later reads as
						// dataGrid.SelectedItem.
						dgSender.SelectedItem = null;
						currentRow.IsSelected = true;

						// The last column's cell is the anchor for the popup. With its top-left at
						// screen (900, 300), the popup is placed at (730, 301): 170 to the left
						// and 1 below.
						var currentCell = dgSender.GetCell(currentRow, dgSender.Columns.Count - 1);

						if (currentCell != null && currentCell.DataContext != null && currentCell.DataContext is MarketInfo)
						{
							marketTypeListBox.Items.Clear();

							// Placeholder entry shown while the sub-markets load; it stays in the
							// list if GetSubMarkets returns null.
							ListBoxItem lbi = new ListBoxItem();
							lbi.Content = Strings.Strings.Main_20;
							lbi.Tag = "-1";
                            marketTypeListBox.Items.Add(lbi);

							var located = currentCell.PointToScreen(new Point(0, 0));

							interfacePopup.HorizontalOffset = located.X - 170;
							interfacePopup.VerticalOffset = located.Y + 1;
							interfacePopup.IsOpen = true;

							var market = (MarketInfo)currentCell.DataContext;

							// The popup is already open during this await, so the user sees the
							// placeholder until the result arrives; the list is then cleared again
							// to drop it.
							var eventTypes = await wtFactory.GetSubMarkets(market.EventId, market.BFDate);
							if (eventTypes != null)
							{
								marketTypeListBox.Items.Clear();

								// Sub-markets are listed by name, each tagged with its Id, which
								// becomes the market id in marketTypeListBox_SelectionChanged.
								foreach (var subMarket in eventTypes.OrderBy(l => l.Name))
								{
                                    lbi = new ListBoxItem();
									lbi.Content = subMarket.Name;
									lbi.Tag = subMarket.Id;

                                    marketTypeListBox.Items.Add(lbi);
								}
							}
						}

						e.Handled = true;
					}
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// A sub-market chosen in the popup: its tag is taken as the market id, and the grid's
		/// selected row gives the event, using the same window lookup order as a left click. On
		/// success the row selection is cleared and the popup closed.
		/// </summary>
		private void marketTypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				var selectedItem = (ListBoxItem)marketTypeListBox.SelectedItem;

				if (selectedItem != null && selectedItem.Tag != null)
				{
					// A tag that is not a string throws here, and the exception is logged by the
					// catch below.
					var marketId = (string)selectedItem.Tag;
					// The grid sits inside filterContentControl's content, so it is found by name
					// in the visual tree rather than through a field.
					var dataGrid = FindVisualChild<DataGrid>(filterContentControl, "marketsDataGrid");

					if (dataGrid != null && dataGrid.SelectedItem != null && dataGrid.SelectedItem is MarketInfo)
					{
						var market = (MarketInfo)dataGrid.SelectedItem;

                        if (mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == marketId).Count() > 0)
                        {
                            var gw = mainWindow.GridWindows.Where(l => l.Market != null && l.Market.Id == marketId).FirstOrDefault();
                            if (gw.WindowState == WindowState.Minimized) gw.WindowState = WindowState.Normal;
                            gw.Activate();
                        }
                        else if (mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == marketId).Count() > 0)
                        {
                            var lw = mainWindow.LadderWindows.Where(l => l.Market != null && l.Market.Id == marketId).FirstOrDefault();
                            if (lw.WindowState == WindowState.Minimized) lw.WindowState = WindowState.Normal;
                            lw.Activate();
                        }
                        else if (mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == marketId).Count() > 0)
                        {
                            var mw = mainWindow.MultiBetWindows.Where(l => l.Market != null && l.Market.Id == marketId).FirstOrDefault();
                            if (mw.WindowState == WindowState.Minimized) mw.WindowState = WindowState.Normal;
                            mw.Activate();
                        }
                        else if (mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == marketId).Count() > 0)
                        {
                            var cw = mainWindow.ChartWindows.Where(l => l.Market != null && l.Market.Id == marketId).FirstOrDefault();
                            if (cw.WindowState == WindowState.Minimized) cw.WindowState = WindowState.Normal;
                            cw.Activate();
                        }
						else if (mainWindow.MarketsWindows.Where(l => l.EventId == market.EventId).Count() > 0)
						{
							var mw = mainWindow.MarketsWindows.Where(l => l.EventId == market.EventId).FirstOrDefault();
							if (mw.WindowState == WindowState.Minimized) mw.WindowState = WindowState.Normal;
							mw.Activate();
						}
						else
						{
							switch (wtFactory.UserOptions.InterfaceSelected)
							{
                                case InterfacesEnum.Ladder:
                                    mainWindow.OpenLadderWindow(marketId, true, null);
                                    break;
                                case InterfacesEnum.Grid:
                                    mainWindow.OpenGridWindow(marketId, true, null);
                                    break;
                                case InterfacesEnum.Markets:
                                    mainWindow.OpenMarketsWindow(market.EventId, market.BFDate, true, null);
                                    break;
                                case InterfacesEnum.MULTIBET:
                                    mainWindow.OpenMultiBetWindow(marketId, true, null);
                                    break;
								case InterfacesEnum.CHART:
                                    mainWindow.OpenChartWindow(marketId, true, null);
                                    break;
                            }
						}

						e.Handled = true;
						dataGrid.SelectedItem = null;

						interfacePopup.IsOpen = false;
					}
				}

				// Always cleared, so picking the same entry again raises SelectionChanged anew.
				// The re-entry this causes arrives with a null SelectedItem, which the check above
				// skips.
				marketTypeListBox.SelectedItem = null;
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// Mouse down inside the grid while the popup mode is in use. Clicking the already selected
		/// row deselects it and closes the popup; any other row is selected and gets the popup and
		/// sub-market list, as on a right click.
		/// </summary>
		private async void dataGridPopup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Set before anything else, so it is raised even when no row is found or an
				// exception follows.
				isClickInterfaceOptions = true;

				var dataGrid = (sender as FrameworkElement).GetVisualParentByType(typeof(DataGrid)) as DataGrid;

				if (dataGrid != null)
				{
					var currentRow = (e.OriginalSource as FrameworkElement).GetVisualParentByType(typeof(DataGridRow)) as DataGridRow;

					if (currentRow != null)
					{
						if (currentRow.IsSelected)
						{
							dataGrid.SelectedItem = null;
							interfacePopup.IsOpen = false;
						}
						else
						{
							dataGrid.SelectedItem = null;
							currentRow.IsSelected = true;

							// Unlike the right-click handler, the popup is anchored to the cell
							// actually clicked, not to the row's last column.
							var currentCell = (e.OriginalSource as FrameworkElement).GetVisualParentByType(typeof(DataGridCell)) as DataGridCell;

							if (currentCell != null && currentCell.DataContext != null && currentCell.DataContext is MarketInfo)
							{
								marketTypeListBox.Items.Clear();

								ListBoxItem lbi = new ListBoxItem();
								lbi.Content = Strings.Strings.Main_20;
								lbi.Tag = "-1";
                                marketTypeListBox.Items.Add(lbi);

								var located = currentCell.PointToScreen(new Point(0, 0));

								interfacePopup.HorizontalOffset = located.X - 170;
								interfacePopup.VerticalOffset = located.Y + 1;
								interfacePopup.IsOpen = true;

								var market = (MarketInfo)currentCell.DataContext;

								var eventTypes = await wtFactory.GetSubMarkets(market.EventId, market.BFDate);
								if (eventTypes != null)
								{
									marketTypeListBox.Items.Clear();

									foreach (var subMarket in eventTypes.OrderBy(l => l.Name))
									{
										lbi = new ListBoxItem();
										lbi.Content = subMarket.Name;
										lbi.Tag = subMarket.Id;

                                        marketTypeListBox.Items.Add(lbi);
									}
								}
							}
						}

						e.Handled = true;
					}
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// Change of the number of markets to show: the grid is hidden behind the loading overlay
		/// while the odds column width is reset and the filter is refreshed with the new count. The
		/// catch block undoes the hiding, so a failed refresh never leaves the grid invisible.
		/// </summary>
		private async void numMarketsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				HideInterfaceOptions();

				if (filterContentControl.Content != null && filterContentControl.Content is Filter)
				{
					loadingGrid.Visibility = Visibility.Visible;
					loadingGif.Position = TimeSpan.FromSeconds(0);
					loadingGif.Play();

					Filter filter = (Filter)filterContentControl.Content;

					var grid = FindVisualChild<DataGrid>(filterContentControl, "marketsDataGrid");
					if (grid != null)
					{
						grid.Visibility = Visibility.Hidden;
						// Column 5 is the odds column, sized from the filter as in
						// marketsTabControl_SelectionChanged; UpdateLayout applies the width
						// before the refresh.
						grid.Columns[5].Width = new DataGridLength(filter.OddsWidth);
						grid.UpdateLayout();
					}

                    // Alert filters are not refreshed here; only the grid and overlay are toggled.
                    if (!filter.IsAlert)
					{
                        ListBox lb = (ListBox)e.Source;
                        // Index 0 gives 25, index 1 gives 50, and any other index, including -1
                        // for no selection, gives 100.
                        var numMarkets = lb.SelectedIndex == 0 ? 25 : lb.SelectedIndex == 1 ? 50 : 100;
                        await wtFactory.RefreshFilter(filter, numMarkets);
					}

                    // Unchecking numMarketsCheckBox is done after the refresh on every
                    // non-throwing path, alert filters included.
                    var checkBox = FindVisualChild<CheckBox>(filterContentControl, "numMarketsCheckBox");
                    if (checkBox != null) checkBox.IsChecked = false;

					if (grid != null) grid.Visibility = Visibility.Visible;

					loadingGif.Stop();
					loadingGrid.Visibility = Visibility.Hidden;
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);

				var hiddenGrid = FindVisualChild<DataGrid>(filterContentControl, "marketsDataGrid");
				if (hiddenGrid != null) hiddenGrid.Visibility = Visibility.Visible;

				loadingGif.Stop();
				loadingGrid.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Depth-first, pre-order search of the visual tree under depObj for an element of type T
		/// with the given Name. A child's whole subtree is searched before its next sibling, so the
		/// first match in that order wins; null comes back when there is no match or depObj is
		/// null.
		/// </summary>
		private static T FindVisualChild<T>(DependencyObject depObj, string name) where T : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					var child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T && ((FrameworkElement)child).Name == name)
					{
						return (T)child;
					}
					else
					{
						T childItem = FindVisualChild<T>(child, name);
						if (childItem != null) return childItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The grid's ScrollViewer raises ScrollChanged inside the grid, so registering on the
		/// DataGrid catches it as it bubbles up.
		/// </summary>
		private void DataGrid_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
                HideInterfaceOptions();
                ((DataGrid)sender).AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(DataGrid_ScrollChanged));
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}


		/// <summary>
		/// On each scroll, every item whose row container exists and is at least partly inside
		/// sender's area gets MarketInfo.Visible set to true. Rows without a generated container
		/// are skipped, and the flag is never reset to false here, so it marks rows that have been
		/// in view at least once.
		/// </summary>
		private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			try
			{
				var dataGrid = (sender as FrameworkElement).GetVisualParentByType(typeof(DataGrid)) as DataGrid;

				if (dataGrid != null)
				{
					foreach (var item in dataGrid.Items)
					{
						var container = dataGrid.ItemContainerGenerator.ContainerFromItem(item);

						if (container != null && IsUserVisible((FrameworkElement)container, (FrameworkElement)sender))
						{
							((MarketInfo)item).Visible = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// A row counts as visible when it is visible and either its top-left or bottom-right
		/// corner, in container coordinates, lies inside the container. Example: in a 400-high
		/// container, a row spanning y 390 to 410 has its top-left at y 390 and counts; one
		/// spanning 410 to 430 does not. A row taller than the container with both corners outside
		/// also counts as not visible.
		/// </summary>
		private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
		{
			if (!element.IsVisible) return false;

			Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
			Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
			return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
		}

		/// <summary>
		/// Switching tabs makes the chosen tab currentFilter, restyles all tabs, refreshes the
		/// filter's markets and sets up its grid and header text. The loading overlay is started
		/// outside the try and stopped after the catch, so it is hidden whether or not an exception
		/// occurs.
		/// </summary>
		public async void marketsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            loadingGrid.Visibility = Visibility.Visible;
            loadingGif.Position = TimeSpan.FromSeconds(0);
            loadingGif.Play();

			try
			{
				HideInterfaceOptions();

				if (marketsTabControl.SelectedItem != null && marketsTabControl.SelectedItem is Filter)
				{
					// The alert badge of the tab being left is cleared before currentFilter moves
					// to the new tab.
					if (currentFilter != null && currentFilter.IsAlert) currentFilter.HasAlert = false;

					currentFilter = (Filter)marketsTabControl.SelectedItem;

					// RemoveFilterMarkets is called on every non-alert filter and on the search
					// filter before the new current filter is refreshed.
					foreach (var filter in wtFactory.UserOptions.Filters.Where(l => l.IsAlert == false))
					{
						wtFactory.RemoveFilterMarkets(filter);
					}
					wtFactory.RemoveFilterMarkets(wtFactory.SearchFilter);

					// Z-order climbs up to the selected tab and falls after it. With tabs A, B, C,
					// D and C selected: A gets 1000, B 1001, C 1002, D 1001. Tabs before the
					// selected one get a left shadow, tabs after it a right shadow, and the
					// selected one both.
					bool last = true;
					int zIndex = 1000;
					foreach (var filter in wtFactory.UserOptions.Filters)
					{
						filter.ZIndex = zIndex;

						// Tabs are matched by Name, so any filter sharing the current filter's
						// name is also styled as selected.
						if (filter.Name == currentFilter.Name)
						{
							zIndex--;
							last = false;

							filter.HasLeftShadow = true;
							filter.HasRightShadow = true;

							if (Mode.Instance.IsTrainingMode)
                            {
                                filter.ColorFilterSelected = "#47644E";
                                filter.ColorAlertSelected = "#2A3F2F";
                            }
                            else
                            {
                                filter.ColorFilterSelected = "#2A65B0";
                                filter.ColorAlertSelected = "#243875";
                            }
						}
						else if (last)
						{
							zIndex++;

							filter.HasLeftShadow = true;
							filter.HasRightShadow = false;
						}
						else
						{
							zIndex--;

							filter.HasLeftShadow = false;
							filter.HasRightShadow = true;
						}
					}

					// The loop above touches only UserOptions.Filters; the search filter gets its
					// selected colours here.
					if (currentFilter.IsSearchFilter)
					{
                        if (Mode.Instance.IsTrainingMode)
                        {
                            currentFilter.ColorFilterSelected = "#47644E";
                            currentFilter.ColorAlertSelected = "#2A3F2F";
                        }
                        else
                        {
                            currentFilter.ColorFilterSelected = "#2A65B0";
                            currentFilter.ColorAlertSelected = "#243875";
                        }
					}

					// Search filters are refreshed with up to 1000 markets and other filters with
					// 50; alert filters are not fetched, only their HasAlert flag is cleared.
					if (!currentFilter.IsAlert)
						await wtFactory.RefreshFilter(currentFilter, currentFilter.IsSearchFilter ? 1000 : 50);
					else
						currentFilter.HasAlert = false;

					filterContentControl.Content = currentFilter;

                    // Returns null if the grid is not yet in the visual tree, in which case the
                    // column setup and the sorting timer start are skipped.
                    var dataGrid = FindVisualChild<DataGrid>(filterContentControl, "marketsDataGrid");

                    if (dataGrid != null)
					{
						// A negative IndexOdd value means that odd is not used; the odds column is
						// shown if any of the three is set or the filter is an alert. Example: all
						// three at -1 on a non-alert filter hides it.
						var oddsColumnVisible = (currentFilter.IndexOdd1 >= 0 || currentFilter.IndexOdd2 >= 0 || currentFilter.IndexOdd3 >= 0 || currentFilter.IsAlert);
						dataGrid.Columns[5].Visibility = oddsColumnVisible ? Visibility.Visible : Visibility.Hidden;
						dataGrid.Columns[5].Width = new DataGridLength(currentFilter.OddsWidth);
						dataGrid.UpdateLayout();

						// The grid is handed to sortingTimer through its Tag before the timer is
						// enabled.
						sortingTimer.Tag = dataGrid;
						sortingTimer.IsEnabled = true;
					}

					// The search header puts the query where the string's "Example" text stands.
					// If searchTxtName is not found, the assignment throws and the exception is
					// logged.
					if (currentFilter.IsSearchFilter)
						FindVisualChild<TextBlock>(filterContentControl, "searchTxtName").Text = Strings.Strings.Home_352.Replace("Example", currentFilter.SearchQuery);
					else if (currentFilter.IsAlert)
						FindVisualChild<TextBlock>(filterContentControl, "searchTxtName").Text = Strings.Strings.Home_363;
					else
						FindVisualChild<TextBlock>(filterContentControl, "searchTxtName").Text = Strings.Strings.Home_359;
				}
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}

            loadingGif.Stop();
            loadingGrid.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Jumps back to the start when the loading animation ends, so it keeps looping while the
		/// overlay is shown.
		/// </summary>
		private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
		{
			try
			{
				loadingGif.Position = TimeSpan.FromMilliseconds(1);
			}
			catch (Exception ex)
			{
				wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
			}
		}

		/// <summary>
		/// On every layout pass the selected-tab colours of each filter are set again from the
		/// current training-mode state, so a change of mode shows up at the next layout.
		/// </summary>
		private void Grid_LayoutUpdated(object sender, EventArgs e)
		{
			try
			{
                foreach (var filter in wtFactory.UserOptions.Filters)
                {
                    if (Mode.Instance.IsTrainingMode)
                    {
                        filter.ColorFilterSelected = "#47644E";
                        filter.ColorAlertSelected = "#2A3F2F";
                    }
                    else
                    {
                        filter.ColorFilterSelected = "#2A65B0";
                        filter.ColorAlertSelected = "#243875";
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
