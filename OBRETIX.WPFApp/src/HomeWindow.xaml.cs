/*
 * Code-behind for a secondary window that is placed and dragged next to a main window, either on
 * its own or as part of a window group. The constructor restores the saved size and position,
 * clamping them to the current screen's working area. Loaded binds the window to the shared
 * factory and fills the highlighted-markets and alerts panels; Closing writes the final bounds
 * back to the same user options. A drag runs through three handlers: the title bar records the
 * grab offset and captures the mouse, MouseMove moves this window (and in group mode the main and
 * tool windows), and MouseLeftButtonUp releases the capture. Typing in the search box restarts a
 * 500 ms timer, and its tick runs or removes a market search once typing pauses.
 */
namespace OBRETIX.WPFApp
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using OBRETIX.Core.TO;
    using OBRETIX.Core.TO.Alerts;
    using WT.Util;

    using Condition = OBRETIX.Core.TO.Alerts.Condition;

    /// <summary>
    /// HomeWindow class (the main window is MainWindow)
    /// </summary>
    public partial class HomeWindow : BaseWindow
    {
        /// <summary>
        /// DispatcherTimer for filter name search
        /// </summary>
        private DispatcherTimer searchTimer;

        /// <summary>
        /// MainWindow class instance
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// Core class
        /// </summary>
        private Core.Factory wtFactory;

        /// <summary>
        /// Event type identifier kept by the window; the search code reads the event type from
        /// currentFilter instead.
        /// </summary>
        private string eventTypeId;

        /// <summary>
        /// Competition selections shown in two items controls; the constructor seeds it with one
        /// placeholder entry whose id is "-1000".
        /// </summary>
        private ObservableCollection<EventType> marketSelections;

        /// <summary>
        /// Conditions bound to conditionsAlertItemsControl, starting empty.
        /// </summary>
        private ObservableCollection<Condition> conditionsSelected;

        /// <summary>
        /// Second condition collection, created empty in the constructor and not bound to any
        /// control there.
        /// </summary>
        private ObservableCollection<Condition> conditionsSelectedFinal;

        private Filter editFilter = null;

        private bool isEditAlert = false;

        private bool isEditCondition = false;

        /// <summary>
        /// Filter the search box works against; the text-changed and tick handlers dereference it,
        /// so it must be set before the user can type.
        /// </summary>
        private Filter currentFilter;

        private Condition editedCondition = null;

        /// <summary>
        /// Condition counter, reset to 0 in the constructor.
        /// </summary>
        private int conditionId;

        /// <summary>
        /// DispatcherTimer for filter marketTypes edit order
        /// </summary>
        private DispatcherTimer sortingTimer;

        /// <summary>
        /// Distance from the window's top-left corner to the cursor at the start of a drag, in
        /// screen coordinates; MouseMove subtracts it so the grabbed point stays under the cursor.
        /// </summary>
        private Point offset;

        /// <summary>
        /// One-shot flag checked and then cleared on every left-button release; while it is true,
        /// that release does not hide the filters.
        /// </summary>
        private bool isClickInterfaceOptions;

        /// <summary>
        /// Initializes a new instance of the HomeWindow class
        /// </summary>
        /// <param name="mainWindow">MainWindow class instance</param>
        /// <param name="wtFactory">Core class</param>
        public HomeWindow(MainWindow mainWindow, Core.Factory wtFactory)
        {
            // Any exception in construction is logged with the class and method name, and the
            // window is still returned in whatever state it reached.
            try
            {
                this.InitializeComponent();
         
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;

                this.marketSelections = new ObservableCollection<EventType>()
                    {
                        new EventType("-1000", Strings.Strings.Home_57),
                    };

                this.conditionsSelected = new ObservableCollection<Condition>();

                if (this.marketSelections.Count > 0)
                {
                    // Both competition controls share one collection, so a change to
                    // marketSelections shows in both lists at once.
                    this.selectedCompetitionsItemsControl.ItemsSource = this.marketSelections;
                    this.selectedCompetitionsAlertItemsControl.ItemsSource = this.marketSelections;
                }

                // The search timer debounces typing: it stays disabled until the text changes, and
                // its tick turns it off again, so each burst of typing triggers at most one
                // search.
                this.searchTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 0, 500),
                    IsEnabled = false,
                };
                this.searchTimer.Tick += this.searchTimer_Tick;

                // One-second timer for reordering, also created disabled; Closing detaches its
                // Tick handler along with the search timer's.
                this.sortingTimer = new DispatcherTimer()
                {
                    Interval = new TimeSpan(0, 0, 0, 1),
                    IsEnabled = false,
                };
                this.sortingTimer.Tick += this.sortingTimer_Tick;


                // The saved bounds are applied before the screen lookup below, which is given this
                // window, and are applied again once they have been clamped.
                this.Height = this.wtFactory.UserOptions.HomeWindowPosition.Height;
                this.Width = this.wtFactory.UserOptions.HomeWindowPosition.Width;
                this.Top = this.wtFactory.UserOptions.HomeWindowPosition.Top;
                this.Left = this.wtFactory.UserOptions.HomeWindowPosition.Left;
                System.Windows.Forms.Screen screen = Util.WindowHelpers.CurrentScreen(this);
                // If the window's bottom edge falls below the working area, it is moved up so its
                // bottom touches the area's bottom, but never above the area's top. Example: area
                // Top 0, Height 1040, saved Top 900, Height 400: 1300 > 1040, so Top becomes 640;
                // with a saved Height of 1200 the difference is negative and Top becomes 0.
                if (this.wtFactory.UserOptions.HomeWindowPosition.Top + this.wtFactory.UserOptions.HomeWindowPosition.Height > screen.WorkingArea.Height + screen.WorkingArea.Top)
                {
                    this.wtFactory.UserOptions.HomeWindowPosition.Top = (screen.WorkingArea.Height - this.wtFactory.UserOptions.HomeWindowPosition.Height < 0 ? 0 : screen.WorkingArea.Height - this.wtFactory.UserOptions.HomeWindowPosition.Height) + screen.WorkingArea.Top;
                }
                else if (this.wtFactory.UserOptions.HomeWindowPosition.Top > screen.WorkingArea.Height + screen.WorkingArea.Top || this.wtFactory.UserOptions.HomeWindowPosition.Top < screen.WorkingArea.Top)
                {
                    this.wtFactory.UserOptions.HomeWindowPosition.Top = screen.WorkingArea.Top;
                }

                // A window lying fully right of the working area, or fully left of it, is placed
                // at the area's left edge minus 320; with the area starting at 0 that gives Left
                // -320. Width is not clamped.
                if (this.wtFactory.UserOptions.HomeWindowPosition.Left > screen.WorkingArea.Width + screen.WorkingArea.Left || (this.wtFactory.UserOptions.HomeWindowPosition.Left + this.wtFactory.UserOptions.HomeWindowPosition.Width) < screen.WorkingArea.Left)
                {
                    this.wtFactory.UserOptions.HomeWindowPosition.Left = screen.WorkingArea.Left - 320;
                }

                // Height is capped at the working-area height; this runs after the Top correction,
                // which used the uncapped height.
                if (this.wtFactory.UserOptions.HomeWindowPosition.Height > screen.WorkingArea.Height)
                {
                    this.wtFactory.UserOptions.HomeWindowPosition.Height = screen.WorkingArea.Height;
                }

                this.Height = this.wtFactory.UserOptions.HomeWindowPosition.Height;
                this.Width = this.wtFactory.UserOptions.HomeWindowPosition.Width;
                this.Top = this.wtFactory.UserOptions.HomeWindowPosition.Top;
                this.Left = this.wtFactory.UserOptions.HomeWindowPosition.Left;


                // The filter content stays hidden until Loaded makes it visible.
                this.filterContentControl.Visibility = Visibility.Hidden;
                
                this.conditionsSelectedFinal = new ObservableCollection<Condition>();
                this.conditionsAlertItemsControl.ItemsSource = this.conditionsSelected;
                this.conditionId = 0;

                // Filters saved in the user options are preselected in the two grids; IsAlert
                // splits them, with non-alert filters going to the filters grid and alerts to the
                // alerts grid.
                if (openFiltersDataGrid != null)
                {
                    foreach (Filter filter in this.wtFactory.UserOptions.Filters.Where(l => !l.IsAlert))
                    {
                        openFiltersDataGrid.SelectedItems.Add(filter);
                    }
                }


                if (openAlertsDataGrid != null)
                {
                    foreach (Filter filter in this.wtFactory.UserOptions.Filters.Where(l => l.IsAlert))
                    {
                        openAlertsDataGrid.SelectedItems.Add(filter);
                    }
                }

                showContextSearchBox = false;
            }
            catch (Exception ex)
            {
                // Failures are logged with the declaring type's full name and the method name,
                // taken through reflection.
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// Sets data context and user controls.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The snap flag is cleared first, so it stays false if anything below throws
                // before it is recomputed.
                this.isSnap = false;
                // Bindings in the window resolve against the shared factory, the same object whose
                // UserOptions the code-behind reads and writes.
                this.DataContext = this.wtFactory;
                this.wtFactory.UserOptions.IsOpenHomeWindow = true;
                // The main window's button for reopening this window is hidden while the window is
                // shown; minimizing outside group mode shows it again.
                this.mainWindow.HideButtonHomeWindow();

                // The window counts as snapped only when its left edge exactly equals the main
                // window's right edge and both tops are equal.
                double right = this.mainWindow.Left + this.mainWindow.ActualWidth;
                double top = this.mainWindow.Top;
                this.isSnap = this.Left == right && this.Top == top;

                this.filterContentControl.Visibility = Visibility.Visible;

                // The highlighted-markets panel is created only when IsHighlightMarketsVisible is
                // true; otherwise its host stays empty.
                if (!(!this.wtFactory.UserOptions.IsHighlightMarketsVisible))
                {
                    this.ucHighligthedMarkets.Content = new UserControls.HighlightMarketsUserControl(this.wtFactory, mainWindow, 0);
                }
                
                // A new alerts control is built each time Loaded runs, and it is given both this
                // window and the main window.
                this.ucAlerts.Content = new UserControls.UCAlerts(this.wtFactory, this, false, null,this.mainWindow);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Window_Closing event handler.
        /// Saves the window position and detaches the timers.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Actual size and current position are written back into HomeWindowPosition, which
                // the constructor reads and clamps the next time the window opens.
                this.wtFactory.UserOptions.HomeWindowPosition.Height = this.ActualHeight;
                this.wtFactory.UserOptions.HomeWindowPosition.Width = this.ActualWidth;
                this.wtFactory.UserOptions.HomeWindowPosition.Top = this.Top;
                this.wtFactory.UserOptions.HomeWindowPosition.Left = this.Left;

                // Detaching the Tick handlers stops a pending search or sort tick from running
                // against a closed window.
                this.searchTimer.Tick -= this.searchTimer_Tick;
                this.sortingTimer.Tick -= this.sortingTimer_Tick;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Window_MouseLeftButtonUp event handler.
        /// Release the mouse.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends any drag started in titlePanel_MouseLeftButtonDown, which captured the mouse to
            // this window.
            Mouse.Capture(null);

            if (!this.isClickInterfaceOptions)
            {
                this.HideFilters();
            }

            // The flag is cleared on every release, so it suppresses hiding the filters for one
            // release only.
            this.isClickInterfaceOptions = false;

            System.Windows.Forms.Screen screen = Util.WindowHelpers.CurrentScreen(this);
            // After a drag the window is pulled down if its top edge ended up above the working
            // area.
            if (this.Top < screen.WorkingArea.Top)
            {
                this.Top = screen.WorkingArea.Top;
            }

            // In group mode the main window and the tool window get the same top clamp, since a
            // group drag moves all of them together.
            if(wtFactory.UserOptions.HasGroupWindows)
            {
                if (mainWindow!=null)
                {
                    if (this.mainWindow.Top < screen.WorkingArea.Top)
                    {
                        this.mainWindow.Top = screen.WorkingArea.Top;
                    }
                }

                if (mainWindow.ToolWindow != null)
                {
                    if (this.mainWindow.ToolWindow.Top < screen.WorkingArea.Top)
                    {
                        this.mainWindow.ToolWindow.Top = screen.WorkingArea.Top;
                    }
                }
            }
        }

        /// <summary>
        /// Window_MouseMove event handler
        /// Move the window. Can make visual snap with MainWindow
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving only happens while the left button is held and this window has capture, that
            // is, during a drag started on the title bar.
            if (e.LeftButton == MouseButtonState.Pressed && Mouse.Captured == this)
            {
                if(!wtFactory.UserOptions.HasGroupWindows)
                {
                    // The cursor position is taken in screen coordinates, and subtracting offset
                    // gives the window's new top-left corner.
                    var pos = this.PointToScreen(Mouse.GetPosition(this));
                    double x = pos.X - this.offset.X;
                    double y = pos.Y - this.offset.Y;
                    // Snap logic: within 25 pixels horizontally of the main window's right edge
                    // plus one, x jumps to that edge; the top also snaps, and isSnap becomes true,
                    // only if y is within 25 pixels of the main window's top as well. Example:
                    // main Left 100, ActualWidth 320 gives mainRight 421; x 410 differs by 11, so
                    // x becomes 421.
                    int snapZone = 25;
                    double mainRight = this.mainWindow.Left + this.mainWindow.ActualWidth + 1;
                    double mainTop = this.mainWindow.Top;
                    if (Math.Abs(mainRight - x) < snapZone)
                    {
                        x = mainRight;

                        if (Math.Abs(mainTop - y) < snapZone)
                        {
                            y = mainTop;
                            this.isSnap = true;
                        }
                        else
                        {
                            this.isSnap = false;
                        }
                    }
                    else
                    {
                        this.isSnap = false;
                    }

                    this.Left = x;
                    this.Top = y;
                }
                else
                {
                    // Group mode moves all windows together: the main window sits 320 pixels to
                    // the left of this window, and the tool window starts at this window's left
                    // edge plus the width of the main window's HomeWindow.
                    var pos = this.PointToScreen(Mouse.GetPosition(this));
                    double x = pos.X - this.offset.X;
                    double y = pos.Y - this.offset.Y;

                    if(mainWindow != null)
                    {
                        this.Left = x;
                        this.Top = y;
                        this.mainWindow.Left = x - 320;
                        this.mainWindow.Top = y;

                        if (this.mainWindow.ToolWindow != null)
                        {
                            this.mainWindow.ToolWindow.Left = x + this.mainWindow.HomeWindow.ActualWidth;
                            this.mainWindow.ToolWindow.Top = y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// titlePanel_MouseLeftButtonDown event handler
        /// On double click groups the windows or toggles the maximized state.
        /// Otherwise gets position of the window (checks Top and Left of the window) to start moving it.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        public void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Option menus are closed first in each title-bar and button handler of this
                // window.
                this.HideInterfaceOptions();

                // A double click either regroups the windows in group mode or toggles between
                // maximized and normal; resizing is limited to minimizing while maximized and
                // allowed again after restoring.
                if (e != null && e.ClickCount == 2)
                {
                    if(wtFactory.UserOptions.HasGroupWindows)
                    {
                        this.mainWindow.GroupWindows();
                    }
                    else if (this.WindowState != WindowState.Maximized)
                    {
                        this.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        this.ResizeMode = System.Windows.ResizeMode.CanResize;
                        this.WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    // A single click stores the grab offset and captures the mouse, so later move
                    // events reach this window even when the cursor leaves the title bar.
                    Point mousePos = this.PointToScreen(Mouse.GetPosition(this));
                    Point frmPos = new Point(this.Left, this.Top);
                    this.offset = (Point)(mousePos - frmPos);

                    Mouse.Capture(this, CaptureMode.Element);
                }

                // Handled is set only when event args are present, because the handler tolerates a
                // null e.
                if (e != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// minimize_MouseLeftButtonDown event handler
        /// Minimizes the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // In group mode minimizing goes to the main window; otherwise this window is
                // hidden and minimized, and the main window shows the button that reopens it.
                if(this.wtFactory.UserOptions.HasGroupWindows)
                {
                    this.mainWindow.WindowState = WindowState.Minimized;
                }
                else
                {
                    this.Hide();
                    this.WindowState = WindowState.Minimized;
                    this.mainWindow.ShowButtonHomeWindow();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// maximize_MouseLeftButtonDown event handler
        /// Maximizes or sets normal size of the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // Same branching as the double-click path of the title bar: regroup in group mode,
                // otherwise toggle the maximized state along with the matching resize mode.
                if (this.wtFactory.UserOptions.HasGroupWindows)
                {
                    this.mainWindow.GroupWindows();
                }
                else if (this.WindowState != WindowState.Maximized)
                {
                    this.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.ResizeMode = System.Windows.ResizeMode.CanResize;
                    this.WindowState = WindowState.Normal;
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// close_MouseLeftButtonDown event handler
        /// Closes the window
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // In group mode the close button closes the main window. Otherwise the window runs
                // its own close routine, clears the group menu item and the HasGroupWindows
                // option, and closes only itself.
                if(this.wtFactory.UserOptions.HasGroupWindows)
                {
                    this.mainWindow.Close();
                }
                else
                {
                    e.Handled = true;
                    this.closeWindow();
                    this.mainWindow.itemGroupWindow.IsChecked = false;
                    this.wtFactory.UserOptions.HasGroupWindows = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// pin_Checked event handler
        /// Pin on top the window
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // Activate brings the window forward right away after it is made topmost.
                this.Topmost = true;
                this.Activate();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// pin_Unchecked event handler.
        /// Desactivate pin on top window
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();
                this.Topmost = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // Turning the timer off and on restarts its interval, so the search runs 500 ms
                // after the last keystroke instead of on each one.
                this.searchTimer.IsEnabled = false;
                this.searchTimer.IsEnabled = true;

                // The label text depends on the filter kind: for a search filter the "Example"
                // placeholder in the resource string is replaced by the filter's SearchQuery;
                // alerts and other filters get fixed strings.
                if (this.currentFilter.IsSearchFilter)
                {
                    TextBlock searchTxtName = FindVisualChild<TextBlock>(this.filterContentControl, "searchTxtName");
                    searchTxtName.Text = Strings.Strings.Home_352.Replace("Example", this.currentFilter.SearchQuery);
                }
                else if (this.currentFilter.IsAlert)
                {
                    TextBlock searchTxtName = FindVisualChild<TextBlock>(this.filterContentControl, "searchTxtName");
                    searchTxtName.Text = Strings.Strings.Home_363;
                }
                else
                {
                    TextBlock searchTxtName = FindVisualChild<TextBlock>(this.filterContentControl, "searchTxtName");
                    searchTxtName.Text = Strings.Strings.Home_359;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void cancelSearchImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.HideInterfaceOptions();

                // Clearing the text raises TextChanged, which restarts the search timer; its tick
                // then sees empty text and removes the search.
                this.searchTextBox.Text = string.Empty;

                this.cancelSearchImage.Visibility = Visibility.Hidden;
                // Focus moves to the tab control, away from the now empty search box.
                this.marketsTabControl.Focus();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void searchTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The tab selection is cleared before the filter list changes and set again
                // afterwards, with the earlier index kept so it can be restored.
                int previousIndex = this.marketsTabControl.SelectedIndex;
                this.marketsTabControl.SelectedIndex = -1;

                // The timer is stopped so that one pause in typing yields exactly one tick.
                this.searchTimer.IsEnabled = false;
                // Text of two characters or fewer counts as empty: "ab" removes the search, while
                // "abc" runs it.
                string search = this.searchTextBox.Text.Length > 2 ? this.searchTextBox.Text : string.Empty;
                if (!string.IsNullOrEmpty(search))
                {
                    this.cancelSearchImage.Visibility = Visibility.Visible;
                    this.wtFactory.SearchMainMarkets(this.currentFilter.EventTypeId, search);
                    // After a search the last entry is selected, index Filters.Count - 1.
                    this.marketsTabControl.SelectedIndex = this.wtFactory.UserOptions.Filters.Count - 1;
                }
                else
                {
                    this.wtFactory.RemoveSearch();
                    // When the search is removed, the earlier tab index is restored but capped at
                    // the last filter. Example: previousIndex 5 with 5 filters becomes 4; an index
                    // of -1 stays -1.
                    this.marketsTabControl.SelectedIndex = previousIndex > this.wtFactory.UserOptions.Filters.Count - 1 ? this.wtFactory.UserOptions.Filters.Count - 1 : previousIndex;
                    this.cancelSearchImage.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
