/*
 * Binds the main window's markup to its code: the XAML loader passes each element that has an id
 * to one of two Connect methods, which store the element in a field, attach its event handlers, or
 * both. IComponentConnector.Connect handles elements created once with the window.
 * IStyleConnector.Connect handles elements that come from styles and templates. Together the two
 * switches cover every id from 1 to 84. A helper at the end hides the home window's interface
 * options, opens the logs window, and logs any exception it hits.
 */
using System;
using System.Collections.Concurrent;
using System.Media;
using System.Reflection;
using System.Runtime.Versioning;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using OBRETIX.Core;
using WT.Util;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Runs once per id while the window's content loads. Each cast assumes the markup gives
        /// that id to an element of the named type, so a mismatch throws InvalidCastException
        /// during loading.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    {
                        // Id 1 is the window itself, which receives its lifecycle, state,
                        // activation and mouse handlers here.
                        MainWindow window = (MainWindow)target;
                        window.Loaded += Window_Loaded;
                        window.Closing += Window_Closing;
                        window.StateChanged += Window_StateChanged;
                        window.MouseLeftButtonUp += Window_MouseLeftButtonUp;
                        window.MouseMove += Window_MouseMove;
                        window.Activated += BaseWindow_Activated;
                        window.Closed += Window_Closed;
                        return;
                    }
                case 2:
                    ((Border)target).MouseLeftButtonDown += titlePanel_MouseLeftButtonDown;
                    return;
                case 3:
                    // The pin checkbox reports its two states through separate handlers, so
                    // pin_Checked and pin_Unchecked together follow every toggle.
                    pinWindow = (CheckBox)target;
                    pinWindow.Checked += pin_Checked;
                    pinWindow.Unchecked += pin_Unchecked;
                    return;
                case 4:
                    MinimizeWindow = (TextBlock)target;
                    MinimizeWindow.MouseLeftButtonDown += minimize_MouseLeftButtonDown;
                    return;
                case 5:
                    MaximizeWindow = (TextBlock)target;
                    MaximizeWindow.MouseLeftButtonDown += maximize_MouseLeftButtonDown;
                    return;
                case 6:
                    closeWindow = (TextBlock)target;
                    closeWindow.MouseLeftButtonDown += close_MouseLeftButtonDown;
                    return;
                // Ids 7 and 84 are two separate images that run the same screen capture handler,
                // and neither is kept in a field.
                case 7:
                case 84:
                    ((Image)target).MouseLeftButtonDown += screenCapture_MouseLeftButtonDown;
                    return;
                case 8:
                    windowsImage = (Image)target;
                    windowsImage.MouseLeftButtonDown += windows_MouseLeftButtonDown;
                    return;
                case 9:
                    openHomeWindow = (MenuItem)target;
                    openHomeWindow.Click += MenuItem_Click;
                    return;
                case 10:
                    openLivescores = (MenuItem)target;
                    openLivescores.Click += MenuItem_Click;
                    return;
                // These menu items share MenuItem_Click with ids 9, 10 and 19 but keep no field,
                // so code can reach them only as the sender of the click.
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 20:
                    ((MenuItem)target).Click += MenuItem_Click;
                    return;
                case 19:
                    itemGroupWindow = (MenuItem)target;
                    itemGroupWindow.Click += MenuItem_Click;
                    return;
                case 21:
                    ((Image)target).MouseLeftButtonDown += settings_MouseLeftButtonDown;
                    return;
                case 22:
                    ((Image)target).MouseLeftButtonDown += accountDetails_MouseLeftButtonDown;
                    return;
                case 23:
                    ((Image)target).MouseLeftButtonDown += logger_MouseLeftButtonDown;
                    return;
                case 24:
                    ((Image)target).MouseLeftButtonDown += logout_MouseLeftButtonDown;
                    return;
                // Ids 25 to 31 only fill fields and attach no events.
                case 25:
                    mainGrid = (Grid)target;
                    return;
                case 26:
                    gridUser = (Grid)target;
                    return;
                case 27:
                    praticeModeCheckBox = (CheckBox)target;
                    // PreviewMouseLeftButtonDown tunnels before the checkbox handles the click
                    // itself, so the handler sees the press before any toggle and can stop it by
                    // marking the event handled.
                    praticeModeCheckBox.PreviewMouseLeftButtonDown += praticeModeCheckBox_PreviewMouseLeftButtonDown;
                    return;
                case 28:
                    licenceTextBlock = (TextBlock)target;
                    return;
                case 29:
                    licenceImage = (Image)target;
                    return;
                case 30:
                    notLicenceImage = (Image)target;
                    return;
                case 31:
                    expireTextBlock = (TextBlock)target;
                    return;
                case 32:
                    shopImage = (Image)target;
                    // Id 31 gets no handler of its own, so only the shop image runs
                    // expireTextBlock_MouseLeftButtonDown.
                    shopImage.MouseLeftButtonDown += expireTextBlock_MouseLeftButtonDown;
                    return;
                case 33:
                    gridUserVenderApi = (Grid)target;
                    return;
                case 34:
                    ((Image)target).MouseLeftButtonDown += closeVendorIdChck_MouseLeftButtonDown;
                    return;
                case 35:
                    vendorClientIdTextBlock = (TextBox)target;
                    return;
                case 36:
                    emailTextBlock = (TextBox)target;
                    return;
                case 37:
                    userCheckBox = (CheckBox)target;
                    return;
                case 38:
                    refresh = (Image)target;
                    refresh.MouseLeftButtonDown += refresh_MouseLeftButtonDown;
                    return;
                case 39:
                    cashOutCheckBox = (CheckBox)target;
                    return;
                case 40:
                    cashOutPanel = (StackPanel)target;
                    return;
                // Both panels run cashOutTotal_MouseLeftButtonUp on a button press, not on
                // release.
                case 41:
                case 42:
                    ((StackPanel)target).MouseLeftButtonDown += cashOutTotal_MouseLeftButtonUp;
                    return;
                case 43:
                    betDelayProgressBar = (ProgressBar)target;
                    return;
                case 44:
                    betDelayTextBlock = (TextBlock)target;
                    return;
                case 45:
                    cashOutMarketsListBox = (ListBox)target;
                    return;
                // Ids 46 to 53, and 56 to 59 further down, are connected through
                // IStyleConnector.Connect instead of this switch.
                case 54:
                    lockedCOCheckBox = (CheckBox)target;
                    return;
                case 55:
                    lockedCOListBox = (ListBox)target;
                    return;
                case 60:
                    betsCheckBox = (CheckBox)target;
                    return;
                case 61:
                    ((Image)target).MouseLeftButtonDown += removeBets_MouseLeftButtonDown;
                    return;
                case 62:
                    ordersTreeView = (TreeView)target;
                    return;
                case 64:
                    searchTextBox = (TextBox)target;
                    searchTextBox.TextChanged += searchTextBox_TextChanged;
                    return;
                case 65:
                    cancelSearchImage = (Image)target;
                    cancelSearchImage.MouseLeftButtonDown += cancelSearchImage_MouseLeftButtonDown;
                    return;
                case 66:
                    marketsTreeView = (TreeView)target;
                    return;
                case 69:
                    notSearchResultsGrid = (Grid)target;
                    return;
                case 70:
                    allSportsCheckBox = (CheckBox)target;
                    return;
                case 73:
                    loadingGrid = (Grid)target;
                    return;
                case 74:
                    // MediaEnded is raised each time playback of the loading animation reaches its
                    // end, and the handler runs then.
                    loadingGif = (MediaElement)target;
                    loadingGif.MediaEnded += MediaElement_MediaEnded;
                    return;
                case 75:
                    marketsCheckBox = (CheckBox)target;
                    return;
                case 76:
                    imgHomeWindow = (Image)target;
                    imgHomeWindow.MouseLeftButtonDown += Image_MouseLeftButtonDown;
                    return;
                case 77:
                    imgRefreshMarket = (Image)target;
                    imgRefreshMarket.MouseLeftButtonDown += imgRefreshMarket_MouseLeftButtonDown;
                    return;
                case 78:
                    recentMarketsCheckBox = (CheckBox)target;
                    return;
                case 79:
                    imgRefresRecenthMarket = (Image)target;
                    imgRefresRecenthMarket.MouseLeftButtonDown += ImgRefresRecentMarket_MouseLeftButtonDown;
                    return;
                case 80:
                    recentMarketsListBox = (ListBox)target;
                    // SelectionChanged is raised for selection changes made in code as well as for
                    // clicks.
                    recentMarketsListBox.SelectionChanged += RecentMarkets_SelectionChanged;
                    return;
                case 81:
                    errorBetFairGrid = (Grid)target;
                    return;
                case 82:
                    ((TextBlock)target).MouseLeftButtonDown += TextBlock_MouseLeftButtonDown_1;
                    return;
                case 83:
                    closeErrorBetfair = (TextBlock)target;
                    closeErrorBetfair.MouseLeftButtonDown += closeErrorBetfair_MouseLeftButtonDown;
                    return;
                // An id without a case connects nothing and only sets _contentLoaded to true.
                default:
                    _contentLoaded = true;
                    return;
            }
        }

        /// <summary>
        /// Runs for elements created from a style or template, once for each created instance, so
        /// every generated item gets its own handler subscription. Ids it does not list are
        /// ignored.
        /// </summary>
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 46:
                    ((Image)target).MouseLeftButtonDown += cashOutMarketVisible_MouseLeftButtonDown;
                    break;
                case 47:
                    ((Image)target).MouseLeftButtonUp += ViewMatchedBetsCashOutMarketsListBox_MouseLeftButtonDown;
                    break;
                case 48:
                    ((TextBlock)target).MouseLeftButtonUp += ViewMatchedBetsCashOutMarketsListBoxTxt_MouseLeftButtonDown;
                    break;
                case 49:
                case 57:
                    ((Image)target).MouseLeftButtonUp += cashOutMarketsListBox_MouseLeftButtonDown;
                    break;
                case 50:
                    ((Image)target).MouseLeftButtonUp += avgOddViewMatchedBetsCashOutMarketsListBox_MouseLeftButtonDown;
                    break;
                // Id 50 is an image that fires on release, while this text block fires the same
                // handler on press.
                case 51:
                    ((TextBlock)target).MouseLeftButtonDown += avgOddViewMatchedBetsCashOutMarketsListBox_MouseLeftButtonDown;
                    break;
                // Four stack panels share the cash-out market handler, which is attached to the
                // press event.
                case 52:
                case 53:
                case 58:
                case 59:
                    ((StackPanel)target).MouseLeftButtonDown += cashOutMarket_MouseLeftButtonUp;
                    break;
                case 56:
                    ((Image)target).MouseLeftButtonDown += lockedCOMarketVisible_MouseLeftButtonDown;
                    break;
                case 63:
                    ((Image)target).MouseLeftButtonUp += orderMarket_MouseLeftButtonDown;
                    break;
                case 67:
                case 71:
                    ((Style)target).Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(treeView_PreviewMouseLeftButtonDown)));
                    break;
                case 68:
                case 72:
                    ((TextBlock)target).MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the home window's interface options only when a home window exists, then opens the
        /// logs window with 0. An exception from either step is passed to the logger along with the
        /// type and method name, and it does not propagate.
        /// </summary>
        private async void HideOptionsAndOpenLogs()
        {
            try
            {
                if (homeWindow != null)
                    homeWindow.HideInterfaceOptions();
                OpenLogsWindow(0);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc($"{MethodBase.GetCurrentMethod().ReflectedType.FullName} {MethodBase.GetCurrentMethod().Name}", ex);
            }
        }
    }
}
#pragma warning restore 1591
