/*
 * Hosts a log viewer window whose tabs either point one shared data grid at one of three log
 * collections on the factory's logger or show a core or status panel instead. The constructor
 * stores the main window, factory and starting tab. Window_Loaded then copies status values into
 * the logger, applies the tab layout and binds the window to the logger; later tab changes re-run
 * the same layout code. Row handlers let the user dismiss an entry or open a draggable report
 * popup whose name and email are checked before sending. Most handlers pass exceptions to the
 * logger's SetLogFunc, but the constructor and sendReportBorder discard them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using OBRETIX.Core;
using WT.Util;
using TO = OBRETIX.Core.TO;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for LogsWindow.xaml
    /// </summary>
    public partial class LogsWindow : BaseWindow
    {
        /// <summary>
        /// Owner window, used here only to show validation messages from SendEmail_Click.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Supplies the logger whose collections and status values back every view in this window.
        /// It is also used to record exceptions, so a null value here would make those catch blocks
        /// throw.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// The log most recently picked, either through its report button or by collapsing its row
        /// details.
        /// </summary>
        private TO.Log curentLog;
        /// <summary>
        /// Tab to select on load. The values 0 to 4 match the branches in Window_Loaded; any other
        /// index leaves the XAML defaults in place.
        /// </summary>
        private int tabIndex;

        /// <summary>
        /// Only stores its arguments after InitializeComponent. The empty catch swallows any
        /// failure, so the fields can stay null and later handlers would then fail inside their own
        /// catch blocks.
        /// </summary>
        public LogsWindow(MainWindow mainWindow, Factory wtFactory, int tabIndex)
        {
            try
            {
                InitializeComponent();
                this.mainWindow = mainWindow;
                this.wtFactory = wtFactory;
                this.tabIndex = tabIndex;
            }
            catch
            { }
        }

        /// <summary>
        /// Runs once the visual tree exists, so the named grids and tab headers can be changed
        /// safely. The status values are copied onto the logger before it becomes the DataContext,
        /// so bindings read current values on their first evaluation.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Changing SelectedIndex can also raise logsTabControl_SelectionChanged, which
                // applies the same layout again because wtFactory is set by now.
                logsTabControl.SelectedIndex = tabIndex;
                wtFactory.Logger.APIUKStatus = wtFactory.BetfairStatus.APIUKStatus;
                wtFactory.Logger.ESAAPIStatus = wtFactory.BetfairStatus.ESAAPIStatus;
                wtFactory.Logger.StatusColor = wtFactory.BetfairStatus.StatusColor;
                wtFactory.Logger.StatusImage = wtFactory.BetfairStatus.HasErrorImage;
                wtFactory.Logger.StatusText = wtFactory.BetfairStatus.StatusText;
                wtFactory.Logger.StatusFontColor = wtFactory.BetfairStatus.FontLogsColor;
                wtFactory.Logger.CoreStatus = wtFactory.BetfairStatus.CoreStatus;

                // The branches below repeat logsTabControl_SelectionChanged. Tabs 0 to 2 reuse
                // logsDataGrid with a different ItemsSource, while tabs 3 and 4 hide the grid and
                // show coreGrid or statusGrid. In every branch the selected tab header gets the
                // largest ZIndex, so it draws over neighbours where headers overlap.
                if (logsTabControl.SelectedIndex == 0)
                {
                    statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                    coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                    logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                    logsDataGrid.ItemsSource = wtFactory.Logger.Logs;
                    tabSystem.SetValue(Panel.ZIndexProperty, 5);
                    tabBetfair.SetValue(Panel.ZIndexProperty, 4);
                    tabApplication.SetValue(Panel.ZIndexProperty, 3);
                    tabCore.SetValue(Panel.ZIndexProperty, 2);
                    tabStatus.SetValue(Panel.ZIndexProperty, 1);
                }
                else if (logsTabControl.SelectedIndex == 1)
                {
                    statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                    coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                    logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                    logsDataGrid.ItemsSource = wtFactory.Logger.BetfairLogs;
                    tabSystem.SetValue(Panel.ZIndexProperty, 3);
                    tabBetfair.SetValue(Panel.ZIndexProperty, 4);
                    tabApplication.SetValue(Panel.ZIndexProperty, 3);
                    tabCore.SetValue(Panel.ZIndexProperty, 2);
                    tabStatus.SetValue(Panel.ZIndexProperty, 1);
                }
                else if (logsTabControl.SelectedIndex == 2)
                {
                    statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                    coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                    logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                    logsDataGrid.ItemsSource = wtFactory.Logger.FuncionalityLogs;
                    tabSystem.SetValue(Panel.ZIndexProperty, 1);
                    tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                    tabApplication.SetValue(Panel.ZIndexProperty, 3);
                    tabCore.SetValue(Panel.ZIndexProperty, 2);
                    tabStatus.SetValue(Panel.ZIndexProperty, 1);
                }
                else if (logsTabControl.SelectedIndex == 3)
                {
                    // coreGrid and statusGrid get no ItemsSource here; they rely on the
                    // DataContext set at the end of this method.
                    statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                    coreGrid.Visibility = System.Windows.Visibility.Visible;
                    logsDataGrid.Visibility = System.Windows.Visibility.Collapsed;
                    tabSystem.SetValue(Panel.ZIndexProperty, 1);
                    tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                    tabApplication.SetValue(Panel.ZIndexProperty, 3);
                    tabCore.SetValue(Panel.ZIndexProperty, 4);
                    tabStatus.SetValue(Panel.ZIndexProperty, 3);
                }
                else if (logsTabControl.SelectedIndex == 4)
                {
                    statusGrid.Visibility = System.Windows.Visibility.Visible;
                    coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                    logsDataGrid.Visibility = System.Windows.Visibility.Collapsed;
                    tabSystem.SetValue(Panel.ZIndexProperty, 1);
                    tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                    tabApplication.SetValue(Panel.ZIndexProperty, 3);
                    tabCore.SetValue(Panel.ZIndexProperty, 4);
                    tabStatus.SetValue(Panel.ZIndexProperty, 5);
                }

                // Assigning HasError its own value runs the property setter again without changing
                // the value, so any logic inside that setter runs once the new collection is in
                // place.
                wtFactory.Logger.HasError = wtFactory.Logger.HasError;
                // Set last, so bindings see the status values copied above.
                this.DataContext = wtFactory.Logger;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Acts as the window's title bar. A double click toggles between maximized and normal, and
        /// a single press starts a drag.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (WindowState != WindowState.Maximized)
                    {
                        // Resizing is turned off while maximized. Restoring here brings back the
                        // resize grip, while maximize_MouseLeftButtonDown restores with plain
                        // CanResize.
                        ResizeMode = ResizeMode.NoResize;
                        WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        ResizeMode = ResizeMode.CanResizeWithGrip;
                        WindowState = WindowState.Normal;
                    }

                }
                else
                {
                    // DragMove requires the left button to be down, which this MouseLeftButtonDown
                    // event ensures.
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Performs the same toggle as a title-bar double click, except that restoring sets
        /// ResizeMode.CanResize without the grip.
        /// </summary>
        private void maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (WindowState != WindowState.Maximized)
                {
                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    ResizeMode = ResizeMode.CanResize;
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Keeps the window above others while the pin is checked. Activate brings it forward at
        /// once.
        /// </summary>
        private void pin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = true;
                Activate();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void pin_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void BaseWindow_ContentRendered(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Dismisses one log row. It walks up the visual tree from the clicked element to its
        /// DataGridRow; if no row is found, the loop ends at null and nothing changes.
        /// </summary>
        private void dontSendReportBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject parent = (DependencyObject)e.OriginalSource;
                while (!(parent is DataGridRow) && parent != null) parent = VisualTreeHelper.GetParent(parent);
                if (parent is DataGridRow)
                {
                    (parent as DataGridRow).IsSelected = false;
                    (parent as DataGridRow).DetailsVisibility = System.Windows.Visibility.Hidden;

                    // Searches depth-first for the row's first DataGridCellsPresenter, whose
                    // generator gives access to each cell container.
                    DataGridCellsPresenter dgCellsPresenter = GetVisualChild<DataGridCellsPresenter>(parent as DataGridRow);

                    // Sets fixed colours and a one-pixel bottom border directly on every cell, so
                    // the dismissed row looks like an ordinary unselected row.
                    for (int i = 0; i < dgCellsPresenter.Items.Count; i++)
                    {
                        DataGridCell dc = (DataGridCell)dgCellsPresenter.ItemContainerGenerator.ContainerFromIndex(i);
                        dc.IsSelected = false;
                        dc.Background = Brushes.White;
                        dc.Foreground = (Brush)new BrushConverter().ConvertFrom("#212121");
                        dc.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#EFEFEF");
                        dc.BorderThickness = new Thickness(0, 0, 0, 1);
                    }

                    ((TO.Logger)this.DataContext).HasError = ((TO.Logger)this.DataContext).HasError;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Yields only the rows the grid has already created containers for; items with no
        /// container are skipped. When ItemsSource is null, it yields a single null element instead
        /// of an empty sequence, so callers must handle that case.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            var itemsSource = grid.ItemsSource as IEnumerable;
            if (null == itemsSource)
            {
                yield return null;
                yield break;
            }
            foreach (var item in itemsSource)
            {
                if (grid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    yield return row;
            }
        }

        /// <summary>
        /// Opens the report popup for the log bound to the clicked Border. If the DataContext is
        /// not a TO.Log, log is null, and the resulting exception is discarded by the empty catch.
        /// </summary>
        private async void sendReportBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TO.Log log = (((Border)sender).DataContext) as TO.Log;
                log.HasError = false;
                curentLog = log;
                ((TO.Logger)this.DataContext).HasError = ((TO.Logger)this.DataContext).HasError;

                // Clears the fields so input from a previous report does not carry over.
                txtName.Text = string.Empty;
                txtDetails.Text = string.Empty;
                txtEmail.Text = string.Empty;

                // Places the popup at the border's screen position, shifted 320 to the left. For
                // example, a border at screen X 900 gives a HorizontalOffset of 580, with the same
                // Y.
                Point location = ((Border)sender).PointToScreen(new Point(0, 0));
                systemErrorPopup.HorizontalOffset = location.X - 320;
                systemErrorPopup.VerticalOffset = location.Y;
                systemErrorPopup.IsOpen = true;
            }
            catch { }
        }

        /// <summary>
        /// Forwards the title's mouse event arguments to popupThumb, so a press on the popup title
        /// is also delivered to the thumb that drives the drag.
        /// </summary>
        private void title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                popupThumb.RaiseEvent(e);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves the popup by each drag step. For example, an offset of 580 with a HorizontalChange
        /// of 15 becomes 595.
        /// </summary>
        private void popupThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                systemErrorPopup.HorizontalOffset += e.HorizontalChange;
                systemErrorPopup.VerticalOffset += e.VerticalChange;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The wtFactory check is needed because this handler can run before the constructor
        /// assigns the field, for example while InitializeComponent builds the tab control. Apart
        /// from that, it applies the same per-tab layout as Window_Loaded.
        /// </summary>
        private void logsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.wtFactory != null)
                {
                    if (logsTabControl.SelectedIndex == 0)
                    {
                        statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                        coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                        logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                        logsDataGrid.ItemsSource = wtFactory.Logger.Logs;
                        tabSystem.SetValue(Panel.ZIndexProperty, 5);
                        tabBetfair.SetValue(Panel.ZIndexProperty, 4);
                        tabApplication.SetValue(Panel.ZIndexProperty, 3);
                        tabCore.SetValue(Panel.ZIndexProperty, 2);
                        tabStatus.SetValue(Panel.ZIndexProperty, 1);
                    }
                    else if (logsTabControl.SelectedIndex == 1)
                    {
                        statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                        coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                        logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                        logsDataGrid.ItemsSource = wtFactory.Logger.BetfairLogs;
                        tabSystem.SetValue(Panel.ZIndexProperty, 3);
                        tabBetfair.SetValue(Panel.ZIndexProperty, 4);
                        tabApplication.SetValue(Panel.ZIndexProperty, 3);
                        tabCore.SetValue(Panel.ZIndexProperty, 2);
                        tabStatus.SetValue(Panel.ZIndexProperty, 1);
                    }
                    else if (logsTabControl.SelectedIndex == 2)
                    {
                        statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                        coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                        logsDataGrid.Visibility = System.Windows.Visibility.Visible;
                        logsDataGrid.ItemsSource = wtFactory.Logger.FuncionalityLogs;
                        tabSystem.SetValue(Panel.ZIndexProperty, 1);
                        tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                        tabApplication.SetValue(Panel.ZIndexProperty, 3);
                        tabCore.SetValue(Panel.ZIndexProperty, 2);
                        tabStatus.SetValue(Panel.ZIndexProperty, 1);
                    }
                    else if (logsTabControl.SelectedIndex == 3)
                    {
                        statusGrid.Visibility = System.Windows.Visibility.Collapsed;
                        coreGrid.Visibility = System.Windows.Visibility.Visible;
                        logsDataGrid.Visibility = System.Windows.Visibility.Collapsed;
                        tabSystem.SetValue(Panel.ZIndexProperty, 1);
                        tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                        tabApplication.SetValue(Panel.ZIndexProperty, 3);
                        tabCore.SetValue(Panel.ZIndexProperty, 4);
                        tabStatus.SetValue(Panel.ZIndexProperty, 3);
                    }
                    else if (logsTabControl.SelectedIndex == 4)
                    {
                        statusGrid.Visibility = System.Windows.Visibility.Visible;
                        coreGrid.Visibility = System.Windows.Visibility.Collapsed;
                        logsDataGrid.Visibility = System.Windows.Visibility.Collapsed;
                        tabSystem.SetValue(Panel.ZIndexProperty, 1);
                        tabBetfair.SetValue(Panel.ZIndexProperty, 2);
                        tabApplication.SetValue(Panel.ZIndexProperty, 3);
                        tabCore.SetValue(Panel.ZIndexProperty, 4);
                        tabStatus.SetValue(Panel.ZIndexProperty, 5);
                    }

                    wtFactory.Logger.HasError = wtFactory.Logger.HasError;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Validates the report form and stops at the first failing field. It unchecks SendEmail,
        /// shows a message through the main window and moves keyboard focus to that field.
        /// </summary>
        private async void SendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Names shorter than three characters are rejected, so "Al" fails and "Ann"
                // passes.
                if (txtName.Text.Length < 3)
                {
                    SendEmail.IsChecked = false;
                    mainWindow.AddMessageWindow(Strings.Strings.Msg_12, Strings.Strings.Msg_08,
                                                System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    txtName.Focusable = true;
                    txtName.Focus();
                    Keyboard.Focus(txtName);
                    return;
                }
                Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
                if (!regex.IsMatch(txtEmail.Text) || txtEmail.Text.Length < 8)
                {
                    SendEmail.IsChecked = false;
                    mainWindow.AddMessageWindow(Strings.Strings.Msg_12, Strings.Strings.Msg_08,
                                                System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                    txtEmail.Focusable = true;
                    txtEmail.Focus();
                    Keyboard.Focus(txtEmail);
                    return;
                }

            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Closes the popup and leaves the SendEmail toggle as it is; close_Click also unchecks it.
        /// </summary>
        private void CancelEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                systemErrorPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                systemErrorPopup.IsOpen = false;
                SendEmail.IsChecked = false;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Collapsing a row's details counts as viewing that entry. Its error flag is cleared, it
        /// becomes curentLog, and the logger's HasError setter is run again so the change is picked
        /// up.
        /// </summary>
        private void logsDataGrid_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e)
        {
            try
            {
                if ((e.Row != null) && (e.Row.DataContext is TO.Log) && (e.Row.DetailsVisibility == Visibility.Collapsed))
                {
                    ((TO.Log)e.Row.DataContext).HasError = false;
                    curentLog = ((TO.Log)e.Row.DataContext);
                    ((TO.Logger)this.DataContext).HasError = ((TO.Logger)this.DataContext).HasError;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T. Each child is tested
        /// before its own subtree, and the search stops at the first match; if there is none, it
        /// returns null.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// When loadingGif reaches its end, its position is set back to 1 ms, rewinding the
        /// animation to its start.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
