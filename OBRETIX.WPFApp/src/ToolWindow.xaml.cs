/*
 * Runs a live-scores tool window that shows scores from one shared Factory in four filtered,
 * separately sorted and grouped grids, plus an alert list, and that can move together with the
 * main and home windows. The constructor restores the saved size and position, clamped to the
 * current screen's working area, and Window_Closing writes them back to the same UserOptions
 * record. Window_Loaded builds the four collection views over the shared Scores collection and
 * then checks the time radio buttons, whose Checked handlers set each view's sorting and grouping.
 * A drag starts in the title panel's mouse-down, which records the grab offset and captures the
 * mouse; Window_MouseMove moves this window, or with grouping also the main and home windows, and
 * snaps beside the home window; mouse-up releases the capture. Clicks on grid cells and list items
 * pass the chosen score, market or alert to the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Util;
using WinForms = System.Windows.Forms;
using OBRETIX.WPFApp.Strings;

namespace OBRETIX.WPFApp
{
    public partial class ToolWindow : BaseWindow
    { 
        #region properties

        /// <summary>
        /// Shared application state: user options with saved window bounds and flags, the Scores
        /// collection, alert lists and the logger that every catch block writes to.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Owner of the other windows; this class reads and moves mainWindow and its HomeWindow to
        /// keep them aligned and to open market and grid windows.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// True while this window sits snapped to the right edge of the home window, with its left
        /// edge 1 unit past that edge and the same Top; set on load and during drags, and exposed
        /// through IsSnap.
        /// </summary>
        private bool isSnap;
        /// <summary>
        /// Mouse position minus the window's top-left corner, in screen units, taken when a title
        /// drag starts; Window_MouseMove subtracts it so the grabbed point stays under the cursor.
        /// </summary>
        private Point offset;

        /// <summary>
        /// Four independent views over the same wtFactory.Scores collection, so each grid gets its
        /// own filter, sort and grouping without copying the scores.
        /// </summary>
        ICollectionView soccerScoresView;
        ICollectionView tennisScoresView;
        ICollectionView basketballScoresView;
        ICollectionView volleyballScoresView;

        #endregion properties

        #region ctor

        public ToolWindow( Factory wtFactory, MainWindow mainWindow)
        {
            // The outer try logs a failure of InitializeComponent; the inner one logs a failure
            // while restoring bounds, and the window is still built with whatever bounds were set
            // before the failure.
            try
            {
                this.InitializeComponent();

                this.wtFactory = wtFactory;
                this.mainWindow = mainWindow;

				try
				{


					// The stored bounds are applied first, so the window already sits at its saved
					// place when WindowHelpers.CurrentScreen is asked for its screen; they are
					// applied again after the clamping below.
					Height = this.wtFactory.UserOptions.ToolWindowPosition.Height;
					Width = this.wtFactory.UserOptions.ToolWindowPosition.Width;

					Top = this.wtFactory.UserOptions.ToolWindowPosition.Top;
					Left = this.wtFactory.UserOptions.ToolWindowPosition.Left;


					WinForms.Screen currentWindowScreen = WindowHelpers.CurrentScreen(this);

					// If the bottom edge falls below the working area, Top is moved up so the
					// window ends at the bottom, but never above the area's top. Example: area Top
					// 0, Height 1040, stored Top 900, Height 400 gives 1300 > 1040, so Top becomes
					// 1040 - 400 = 640; with Height 1200 the difference is negative, so Top
					// becomes 0.
					if (this.wtFactory.UserOptions.ToolWindowPosition.Top + this.wtFactory.UserOptions.ToolWindowPosition.Height > (currentWindowScreen.WorkingArea.Height + currentWindowScreen.WorkingArea.Top))
					{
						this.wtFactory.UserOptions.ToolWindowPosition.Top = ((currentWindowScreen.WorkingArea.Height - this.wtFactory.UserOptions.ToolWindowPosition.Height) < 0 ? 0 : (currentWindowScreen.WorkingArea.Height - this.wtFactory.UserOptions.ToolWindowPosition.Height)) + currentWindowScreen.WorkingArea.Top;
					}
					else if (this.wtFactory.UserOptions.ToolWindowPosition.Top > (currentWindowScreen.WorkingArea.Height + currentWindowScreen.WorkingArea.Top) || this.wtFactory.UserOptions.ToolWindowPosition.Top < currentWindowScreen.WorkingArea.Top)
					{
						this.wtFactory.UserOptions.ToolWindowPosition.Top = currentWindowScreen.WorkingArea.Top;
					}


					// A window lying wholly right of the working area, or wholly left of it, is
					// moved to 320 units left of the area's right edge. Example: area Left 0,
					// Width 1920, stored Left 2500 gives Left 1600. Width itself is not clamped.
					if (this.wtFactory.UserOptions.ToolWindowPosition.Left > (currentWindowScreen.WorkingArea.Width + currentWindowScreen.WorkingArea.Left) ||
						(this.wtFactory.UserOptions.ToolWindowPosition.Left + this.wtFactory.UserOptions.ToolWindowPosition.Width) < currentWindowScreen.WorkingArea.Left)
					{
						this.wtFactory.UserOptions.ToolWindowPosition.Left = currentWindowScreen.WorkingArea.Left + currentWindowScreen.WorkingArea.Width - 320;
					}
					// A height taller than the working area is cut to the area's height; Top was
					// chosen above with the old height, so with a too-tall window it has already
					// been set to the area's top.
					if (this.wtFactory.UserOptions.ToolWindowPosition.Height > currentWindowScreen.WorkingArea.Height)
					{
						this.wtFactory.UserOptions.ToolWindowPosition.Height = currentWindowScreen.WorkingArea.Height;
					}


					// The clamped values were written back into UserOptions, so they persist and
					// are now applied to the window.
					Height = this.wtFactory.UserOptions.ToolWindowPosition.Height;
					Width = this.wtFactory.UserOptions.ToolWindowPosition.Width;
					Top = this.wtFactory.UserOptions.ToolWindowPosition.Top;
					Left = this.wtFactory.UserOptions.ToolWindowPosition.Left;
				}
				catch (Exception ex)
				{
                    wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
				}
            }
            catch (Exception e)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e);

            }
        }

        #endregion


        #region interface

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bindings in the markup resolve against the Factory.
                this.DataContext = wtFactory;

                // Marks the live-scores window as open; closeWindow clears the same flag.
                wtFactory.UserOptions.IsOpenLiveScoresWindow = true;
                populateAlertTypeGrid();


                // Works out the snap state for a window restored next to the home window.
                // Window_MouseMove snaps Left to the home window's right edge plus 1.0, so
                // subtracting 1.0 here matches that; the test uses exact equality, so any other
                // offset leaves isSnap false.
                if (mainWindow.HomeWindow != null)
                {
                    double xRight = mainWindow.HomeWindow.Left + mainWindow.HomeWindow.ActualWidth;
                    double yTop = mainWindow.HomeWindow.Top;
                    isSnap = (this.Left - 1.0) == xRight && this.Top == yTop;
                }

                // Copies the visibility option into the CashOut object when the window loads.
                wtFactory.CashOut.IsLiveScoreActive = wtFactory.UserOptions.IsLiveScoresVisible;
                
                // Each view gets its own CollectionViewSource so that setting the Filter on one
                // view does not touch the others. A score is kept only if its EventTypeId string
                // equals the given code, so items that are not Score objects and scores with other
                // codes are hidden.
                soccerScoresView = (new CollectionViewSource { Source = wtFactory.Scores }).View;
                soccerScoresView.Filter = delegate (object item) { Score s = item as Score; return s != null && s.EventTypeId.Equals("1"); };
                soccerDataGrid.ItemsSource = soccerScoresView;
                // Setting IsChecked raises the radio button's Checked handler when the state
                // changes, and that handler uses soccerScoresView, so the view must be assigned
                // before this line.
                timeRadioButton.IsChecked = true;

                tennisScoresView = (new CollectionViewSource { Source = wtFactory.Scores }).View;
                tennisScoresView.Filter = delegate (object item) { Score s = item as Score; return s != null && s.EventTypeId.Equals("2"); };
                tennisDataGrid.ItemsSource = tennisScoresView;
                timeTennisRadioButton.IsChecked = true;

                basketballScoresView = (new CollectionViewSource { Source = wtFactory.Scores }).View;
                basketballScoresView.Filter = delegate (object item) { Score s = item as Score; return s != null && s.EventTypeId.Equals("7522"); };
                basketDataGrid.ItemsSource = basketballScoresView;
                timeBasketRadioButton.IsChecked = true;

                volleyballScoresView = (new CollectionViewSource { Source = wtFactory.Scores }).View;
                volleyballScoresView.Filter = delegate (object item) { Score s = item as Score; return s != null && s.EventTypeId.Equals("998917"); };
                volleyDataGrid.ItemsSource = volleyballScoresView;
                timeVolleyRadioButton.IsChecked = true;

                // With grouped windows the pin toggle is hidden.
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    pinWindow.Visibility = Visibility.Collapsed;
                }

                else
                {
                    pinWindow.Visibility = Visibility.Visible;
                }

                //Caso está no modo de Prática 2.12
                if (wtFactory.PracticeModeExclusive)
                {
                    // In exclusive practice mode the soccer and tennis text boxes show the Tool_24
                    // resource string.
                    soccerTextBox.Text = Strings.Strings.Tool_24;
                    tennisTextBox.Text = Strings.Strings.Tool_24;
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The saved record is the one the constructor reads at the next opening.
                // ActualHeight and ActualWidth are the rendered size, which may differ from the
                // Height and Width that were requested.
                wtFactory.UserOptions.ToolWindowPosition.Height = ActualHeight;
                wtFactory.UserOptions.ToolWindowPosition.Width = ActualWidth;


                wtFactory.UserOptions.ToolWindowPosition.Top = Top;
                wtFactory.UserOptions.ToolWindowPosition.Left = Left;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture taken in titlePanel_MouseLeftButtonDown, which ends the drag,
            // because Window_MouseMove acts only while this window holds the capture.
            Mouse.Capture(null);
            WinForms.Screen currentWindowScreen = WindowHelpers.CurrentScreen(this);

            // After a drag the title bar is kept inside the working area: a Top above the area is
            // pulled down to the area's top, and the bottom edge is not checked.
            if (this.Top < currentWindowScreen.WorkingArea.Top)
            {
                this.Top = currentWindowScreen.WorkingArea.Top;
            }

            // With grouping the main and home windows were moved along with this one, so each of
            // them gets the same top clamp.
            if (wtFactory.UserOptions.HasGroupWindows)
            {
                if (mainWindow != null)
                {
                    if (mainWindow.Top < currentWindowScreen.WorkingArea.Top)
                    {
                        mainWindow.Top = currentWindowScreen.WorkingArea.Top;
                    }
                }

                if (mainWindow.HomeWindow != null)
                {
                    if (mainWindow.HomeWindow.Top < currentWindowScreen.WorkingArea.Top)
                    {
                        mainWindow.HomeWindow.Top = currentWindowScreen.WorkingArea.Top;
                    }
                }

            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only during a title drag: the left button is down and this window owns the
            // mouse capture.
            if (e.LeftButton == MouseButtonState.Pressed && Mouse.Captured == this)
            {
                if (!wtFactory.UserOptions.HasGroupWindows)
                {
                    Point currentMousePosition = PointToScreen(Mouse.GetPosition(this));



                    // New top-left = cursor in screen units minus the grab offset. Example: Left
                    // 100 and a press at screen X 130 give offset.X 30; when the cursor reaches
                    // 500, destX is 470.
                    double destX = currentMousePosition.X - offset.X;
                    double destY = currentMousePosition.Y - offset.Y;

                    if (mainWindow.HomeWindow != null)
                    {
                        // Snap distance in screen units on each axis.
                        int snapTolerance = 25;

                        // Target left edge: 1 unit past the home window's right edge. Example:
                        // home Left 200 and ActualWidth 600 give xRight 801, and a destX of 790 is
                        // within 25, so Left becomes 801.
                        double xRight = mainWindow.HomeWindow.Left + mainWindow.HomeWindow.ActualWidth + 1.0;
                        double yTop = mainWindow.HomeWindow.Top;

                        // The X coordinate snaps on its own, but isSnap turns true only when Top
                        // is also within tolerance and snaps to the home window's Top.
                        if (Math.Abs(xRight - destX) < snapTolerance)
                        {
                            destX = xRight;

                            if (Math.Abs(yTop - destY) < snapTolerance)
                            {
                                destY = yTop;
                                isSnap = true;
                            }
                            else
                            {
                                isSnap = false;
                            }
                        }
                        else
                        {
                            isSnap = false;
                        }
                    }

                    Left = destX;
                    Top = destY;
                }
                else
                {
                    // Grouped drag: this window leads, and the home and main windows are laid out
                    // to its left with the same Top.
                    Point currentMousePosition = PointToScreen(Mouse.GetPosition(this));

                    double destX = currentMousePosition.X - offset.X;
                    double destY = currentMousePosition.Y - offset.Y;


                    if (mainWindow != null)
                    {
                        Left = destX;
                        Top = destY;

                        if (mainWindow.HomeWindow != null)
                        {
                            // The home window's right edge is placed at this window's left edge,
                            // and the main window is placed 320 units left of the home window.
                            // Example: destX 1000 and home width 600 give home Left 400 and main
                            // Left 80.
                            mainWindow.HomeWindow.Left = destX - mainWindow.HomeWindow.ActualWidth;
                            mainWindow.HomeWindow.Top = destY;

                            mainWindow.Left = mainWindow.HomeWindow.Left - 320;
                            mainWindow.Top = destY;
                        }
                        else
                        {
                            // Without a home window the main window goes 320 units left of this
                            // one.
                            mainWindow.Left = destX - 320;
                            mainWindow.Top = destY;
                        }
                    }
                }
            }
        }

        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click either regroups the windows through the main window or toggles
                // maximize; any other click count starts a drag.
                if (e.ClickCount == 2)
                {
                    if (wtFactory.UserOptions.HasGroupWindows)
                    {
                        mainWindow.GroupWindows();
                    }
                    else
                    {
                        if (WindowState != WindowState.Maximized)
                        {
                            // While maximized only minimizing is allowed, and restoring to normal
                            // allows resizing again.
                            ResizeMode = System.Windows.ResizeMode.CanMinimize;
                            WindowState = System.Windows.WindowState.Maximized;
                        }
                        else
                        {
                            ResizeMode = System.Windows.ResizeMode.CanResize;
                            WindowState = System.Windows.WindowState.Normal;
                        }
                    }
                }

                else
                {
                    Point currentMousePosition = this.PointToScreen(Mouse.GetPosition(this));
                    Point origMousePosition = new Point(this.Left, this.Top);

                    // Subtracting two Points gives a Vector, which is cast back to a Point to
                    // store the offset used by Window_MouseMove.
                    offset = (Point)(currentMousePosition - origMousePosition);
                    // The capture makes this window receive the mouse moves and the button-up even
                    // when the cursor leaves it during the drag.
                    Mouse.Capture(this, CaptureMode.Element);
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window is hidden first; with grouping the main window is minimized instead
                // of this one, and otherwise this window is minimized and the main window is asked
                // to ShowButtonToolWindow.
                Hide();

                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    mainWindow.WindowState = System.Windows.WindowState.Minimized;
                }
                else
                {
                    WindowState = System.Windows.WindowState.Minimized;

                    mainWindow.ShowButtonToolWindow();
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same toggle as the title double-click: with grouping it regroups through the
                // main window, otherwise it switches between maximized with CanMinimize and normal
                // with CanResize.
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    mainWindow.GroupWindows();
                }
                else
                {
                    if (WindowState != WindowState.Maximized)
                    {
                        ResizeMode = ResizeMode.CanMinimize;
                        WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        ResizeMode = ResizeMode.CanResize;
                        WindowState = WindowState.Normal;
                    }
                }

                // Marking the event handled stops it from routing on to the handlers of parent
                // elements.
                e.Handled = true;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With grouping, closing this window closes the main window instead.
                if (wtFactory.UserOptions.HasGroupWindows)
                {
                    mainWindow.Close();
                }
                else
                {
                    e.Handled = true;

                    // The open flag is cleared before Close, and Close then raises Window_Closing,
                    // which saves the bounds.
                    closeWindow();

                    Close();
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Topmost is set on every window in the set, then they are activated in the order
                // main, home, this, so this window is activated last.
                mainWindow.Topmost = true;
                if (mainWindow.HomeWindow != null)
                    mainWindow.HomeWindow.Topmost = true;
                Topmost = true;

                mainWindow.Activate();
                if (mainWindow.HomeWindow != null)
                    mainWindow.HomeWindow.Activate();
                Activate();                
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only clears Topmost; no window is activated.
                mainWindow.Topmost = false;
                if (mainWindow.HomeWindow != null)
                    mainWindow.HomeWindow.Topmost = false;
                Topmost = false;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void removeImgMarket_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The sender must be a DataGridCell, otherwise the cast throws and the exception
                // is logged; cells whose DataContext is not a Market are ignored.
                if (((DataGridCell)sender).DataContext != null && ((DataGridCell)sender).DataContext is Market)
                {
                    var market = ((Market)((DataGridCell)sender).DataContext);
                    // The market's rule flag is cleared before it is removed from the Factory's
                    // alert event list.
                    market.HasRule = false;

                    wtFactory.LstAlertEvents.Remove(((Market)((DataGridCell)sender).DataContext));
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void dataGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((DataGridCell)sender).DataContext != null && ((DataGridCell)sender).DataContext is Market)
                {
                    var market = ((Market)((DataGridCell)sender).DataContext);

                    if (market !=null && market.IsMainMarket)
                    {
                        mainWindow.OpenGridWindow(market);
                    }
                }

                e.Handled = true;
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void soccerDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cell's row must hold a Score with a non-empty EventId; such a click asks the
                // main window to open the markets window for that event.
                if (((DataGridCell)sender).DataContext != null && ((DataGridCell)sender).DataContext is Score && !String.IsNullOrEmpty(((Score)((DataGridCell)sender).DataContext).EventId))
                {
                    var eventId = ((Score)((DataGridCell)sender).DataContext).EventId;
                    mainWindow.OpenMarketsWindow(eventId, DateTime.MinValue, true, null);
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void tennisDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same as the soccer grid handler, for cells of the tennis grid.
                if (((DataGridCell)sender).DataContext != null && ((DataGridCell)sender).DataContext is Score && !String.IsNullOrEmpty(((Score)((DataGridCell)sender).DataContext).EventId))
                {
                    var eventId = ((Score)((DataGridCell)sender).DataContext).EventId;
                    mainWindow.OpenMarketsWindow(eventId, DateTime.MinValue, true, null);
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void showDetailsTeams_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void showDetailsTeams_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e)
        {
        }

        private void tennisGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same lookup as the grid handlers, but the sender is a ListBoxItem rather than a
                // DataGridCell.
                if (((ListBoxItem)sender).DataContext != null && ((ListBoxItem)sender).DataContext is Score && !String.IsNullOrEmpty(((Score)((ListBoxItem)sender).DataContext).EventId))
                {
                    var eventId = ((Score)((ListBoxItem)sender).DataContext).EventId;
                    mainWindow.OpenMarketsWindow(eventId, DateTime.MinValue, true, null);
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void selectAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reacts only to alert items whose DataContext is a Filter with a non-empty Name.
                if (((ListBoxItem)sender).DataContext != null && ((ListBoxItem)sender).DataContext is Filter && !string.IsNullOrEmpty(((Filter)((ListBoxItem)sender).DataContext).Name))
                {
                    if (mainWindow.HomeWindow == null)
                    {
                        // Creates and shows the home window on demand; its Closed handler clears
                        // mainWindow.HomeWindow, so the next click creates a new one instead of
                        // using the closed window.
                        mainWindow.HomeWindow = new HomeWindow(mainWindow, wtFactory);
                        mainWindow.HomeWindow.Closed += (s, ev) =>
                        {
                            try
                            {
                                mainWindow.HomeWindow = null;
                            }
                            catch { }
                        };
                        mainWindow.HomeWindow.Show();
                    }
                    // The Filter is selected as a tab only if the home window's tab control
                    // already holds that same item; otherwise the selection is left unchanged.
                    if (mainWindow.HomeWindow.marketsTabControl.Items.Contains(((Filter)((ListBoxItem)sender).DataContext)))
                        mainWindow.HomeWindow.marketsTabControl.SelectedItem = (Filter)((ListBoxItem)sender).DataContext;
                  
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void timeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sort and group descriptions are cleared first because the time and group radio
                // buttons switch the same view, and the descriptions would otherwise pile up from
                // earlier choices.
                soccerScoresView.SortDescriptions.Clear();
                soccerScoresView.GroupDescriptions.Clear();

                // Time mode for soccer: ascending by StartDate, grouped by the TimeDetails
                // property.
                soccerScoresView.SortDescriptions.Add(new SortDescription("StartDate", ListSortDirection.Ascending));
                soccerScoresView.GroupDescriptions.Add(new PropertyGroupDescription("TimeDetails"));

                soccerDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void groupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                soccerScoresView.SortDescriptions.Clear();
                soccerScoresView.GroupDescriptions.Clear();

                // Group mode sorts by country, then competition, then start time, so the rows in
                // each CompetitionDetails group follow a stable order.
                soccerScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Country", ListSortDirection.Ascending));
                soccerScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Competition", ListSortDirection.Ascending));
                soccerScoresView.SortDescriptions.Add(new SortDescription("StartDate", ListSortDirection.Ascending));

                soccerScoresView.GroupDescriptions.Add(new PropertyGroupDescription("CompetitionDetails"));

                soccerDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void timeTennisRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tennisScoresView.SortDescriptions.Clear();
                tennisScoresView.GroupDescriptions.Clear();

                // Unlike soccer, tennis time mode only groups by TimeDetails and adds no sort, so
                // the rows keep the view's own order.
                tennisScoresView.GroupDescriptions.Add(new PropertyGroupDescription("TimeDetails"));

                tennisDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void groupTennisRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tennisScoresView.SortDescriptions.Clear();
                tennisScoresView.GroupDescriptions.Clear();

                // Tennis group mode sorts by country and competition only, with no StartDate key.
                tennisScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Country", ListSortDirection.Ascending));
                tennisScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Competition", ListSortDirection.Ascending));

                tennisScoresView.GroupDescriptions.Add(new PropertyGroupDescription("CompetitionDetails"));

                tennisDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        #endregion

        #region methods

        private async void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void populateAlertTypeGrid()
        {
            // The alert list box is bound directly to the options' Alerts collection; its items
            // are handled by selectAlert_MouseLeftButtonDown.
            alertListBox.ItemsSource = wtFactory.UserOptions.Alerts;
        }

        /// <summary>
        /// Public so callers can clear the open flag; close_MouseLeftButtonDown calls it before
        /// Close.
        /// </summary>
        public void closeWindow()
        {
            try
            {
                wtFactory.UserOptions.IsOpenLiveScoresWindow = false;
            }
            catch (Exception e)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }

        /// <summary>
        /// Places this window to the right of the main window, and of the home window when one is
        /// open, given a grab offset in oPoint. Example: cursor X 500, oPoint.X 20, main width 320
        /// and home width 600 give Left = 480 + 920 = 1400.
        /// </summary>
        public void MoveWindow(Point oPoint)
        {
            try
            {
                Point currentMousePosition = PointToScreen(Mouse.GetPosition(this));

                double destX = currentMousePosition.X - oPoint.X;
                double destY = currentMousePosition.Y - oPoint.Y;

                if (mainWindow.HomeWindow != null)
                {
                    this.Left = destX + mainWindow.ActualWidth + mainWindow.HomeWindow.ActualWidth;
                    this.Top = destY;
                }
                else
                {
                    this.Left = destX + mainWindow.ActualWidth;
                    this.Top = destY;
                }
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
        #endregion

        /// <summary>
        /// Exposes the snap state that Window_Loaded and Window_MouseMove keep up to date.
        /// </summary>
        public bool IsSnap
        {
            get
            {
                return isSnap;
            }
            set
            {
                this.isSnap = value;
            }
        }

        private void timeBasketRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Basketball time mode: clears earlier descriptions and only groups by
                // TimeDetails, with no sort.
                basketballScoresView.SortDescriptions.Clear();
                basketballScoresView.GroupDescriptions.Clear();

                basketballScoresView.GroupDescriptions.Add(new PropertyGroupDescription("TimeDetails"));

                basketDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void groupBasketRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                basketballScoresView.SortDescriptions.Clear();
                basketballScoresView.GroupDescriptions.Clear();

                // Basketball group mode: sorted by country, then competition, and grouped by
                // CompetitionDetails.
                basketballScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Country", ListSortDirection.Ascending));
                basketballScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Competition", ListSortDirection.Ascending));

                basketballScoresView.GroupDescriptions.Add(new PropertyGroupDescription("CompetitionDetails"));

                basketDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void timeVolleyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Volleyball time mode: clears earlier descriptions and only groups by
                // TimeDetails, with no sort.
                volleyballScoresView.SortDescriptions.Clear();
                volleyballScoresView.GroupDescriptions.Clear();

                volleyballScoresView.GroupDescriptions.Add(new PropertyGroupDescription("TimeDetails"));

                volleyDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }

        private void groupVolleyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                volleyballScoresView.SortDescriptions.Clear();
                volleyballScoresView.GroupDescriptions.Clear();

                // Volleyball group mode: sorted by country, then competition, and grouped by
                // CompetitionDetails, then the grid items are refreshed.
                volleyballScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Country", ListSortDirection.Ascending));
                volleyballScoresView.SortDescriptions.Add(new SortDescription("CompetitionDetails.Competition", ListSortDirection.Ascending));

                volleyballScoresView.GroupDescriptions.Add(new PropertyGroupDescription("CompetitionDetails"));

                volleyDataGrid.Items.Refresh();
            }
            catch (Exception exception)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), exception);
            }
        }
    }
}
