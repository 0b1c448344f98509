/*
 * Shows the general settings and keeps them within range while the user edits them. The
 * constructor copies the factory's UserOptions and the saved language setting into the list boxes,
 * check boxes and text boxes. The handlers then keep the two default check boxes from both being
 * ticked, hold the three percentage boxes to whole numbers from 0 to 100, and let the user pick a
 * screenshot folder. Nothing in this class writes values back to UserOptions; it only changes what
 * the controls hold. Every handler catches its own exceptions and passes them to the factory's
 * logger, tagged with the class and method name.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Logique d'interaction pour GeneralUserControl.xaml
    /// </summary>
    public partial class GeneralUserControl : UserControl
    {
        #region attributs
        /// <summary>
        /// Source of UserOptions for the initial values, the DataContext for the XAML bindings, and
        /// the logger used by every catch block.
        /// </summary>
        private OBRETIX.Core.Factory wtFactory;
        /// <summary>
        /// Used only to bring its SettingsWindow back to the front after the folder dialog closes.
        /// </summary>
        private MainWindow mainWindow;
        #endregion

        #region constructeur
        /// <summary>
        /// InitializeComponent has to run first, because it creates the named controls that the
        /// rest of the constructor fills.
        /// </summary>
        public GeneralUserControl(OBRETIX.Core.Factory wtFactory, MainWindow mainWindow)
        {
            try
            {
                this.InitializeComponent();
                this.wtFactory = wtFactory;
                this.mainWindow = mainWindow;

                // XAML bindings on this control resolve against the factory itself, not against
                // UserOptions.
                this.DataContext = this.wtFactory;

                // Maps the saved layout to a row of interfaceListBox. The row order is Ladder 0,
                // Grid 1, Markets 2, MULTIBET 3, CHART 4, so it must follow the item order
                // of the list. Any other value selects row 0.
                var selectIndex = 0;
                switch (this.wtFactory.UserOptions.InterfaceSelected)
                {
                    case OBRETIX.Core.TO.InterfacesEnum.Ladder:
                        {
                            selectIndex = 0;
                            break;
                        }
                    case OBRETIX.Core.TO.InterfacesEnum.Grid:
                        {
                            selectIndex = 1;
                            break;
                        }
                    case OBRETIX.Core.TO.InterfacesEnum.CHART:
                        {
                            selectIndex = 4;
                            break;
                        }
                    case OBRETIX.Core.TO.InterfacesEnum.Markets:
                        {
                            selectIndex = 2;
                            break;
                        }
                    case OBRETIX.Core.TO.InterfacesEnum.MULTIBET:
                        {
                            selectIndex = 3;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                this.interfaceListBox.SelectedIndex = selectIndex;

                // Picks the first language item whose Tag text equals the saved setting. If no Tag
                // matches, the selection stays as the XAML left it. Every item has to be a
                // ListBoxItem, because the loop casts each one.
                foreach (ListBoxItem item in this.languageListBox.Items)
                {
                    if (OBRETIX.WPFApp.Properties.Settings.Default.LanguageSetting == item.Tag.ToString())
                    {
                        this.languageListBox.SelectedItem = item;
                        break;
                    }
                }

                this.checkLiveScores.IsChecked = this.wtFactory.UserOptions.IsLiveScoresVisible;
                // "N0" shows a whole number in the current culture, so a stored 49.6 appears as
                // "50". Values from 0 to 100 never get a group separator.
                this.innerWomTextBox.Text = this.wtFactory.UserOptions.InnerPrice.ToString("N0");
                this.middleWomTextBox.Text = this.wtFactory.UserOptions.MidlePrice.ToString("N0");
                this.outerWomTextBox.Text = this.wtFactory.UserOptions.OuterPrice.ToString("N0");
                this.highlightMarketsCheckBox.IsChecked = this.wtFactory.UserOptions.IsHighlightMarketsVisible;
                this.showBetfairErrorsCheckBox.IsChecked = this.wtFactory.UserOptions.IsBetfairErrorsVisible;

                this.txtFolderNamePrintScreen.Text = this.wtFactory.UserOptions.DefaultPrintScreenFolder;
                // When no folder is stored, the box shows the localized Home_49 text. The tooltip
                // repeats the box text so that a long path can still be read in full.
                if (this.txtFolderNamePrintScreen.Text == string.Empty)
                {
                    this.txtFolderNamePrintScreen.Text = OBRETIX.WPFApp.Strings.Strings.Home_49;
                }
                this.txtFolderNamePrintScreen.ToolTip = this.txtFolderNamePrintScreen.Text;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
        #endregion

        #region evenements
        /// <summary>
        /// Changing the interface row clears the default-interface tick, so the user has to tick it
        /// again for the new choice.
        /// </summary>
        private void interfaceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.defautlInterfaceCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void languageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.defautlLanguageCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// This handler and the next make the two default boxes exclusive: ticking one clears the
        /// other.
        /// </summary>
        private void defautlInterfaceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.defautlLanguageCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void defautlLanguageCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.defautlInterfaceCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Blocks any typed text that contains a non-digit, so "7" gets through but "-", "," or "a"
        /// never reach the box. Pasted text does not raise this event, and only the LostFocus
        /// handlers limit it.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                var numberRegEx = new Regex("[^0-9]+");
                e.Handled = numberRegEx.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Turns commas into dots before an invariant-culture parse, so "12,4" reads as 12.4 and is
        /// shown as "12". Unparsable text, empty text, or anything outside 0 to 100 is replaced by
        /// "50". For example, "150" becomes "50".
        /// </summary>
        private void innerWomTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.innerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    this.innerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.innerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Adds 1 only while the value is below 100, so "42" becomes "43" and "100" stays "100".
        /// Text that is invalid or out of range is reset to "50" instead of being stepped.
        /// </summary>
        private void innerWomUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.innerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val += val < 100 ? 1.00 : 0;

                    this.innerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.innerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Subtracts 1 only while the value is above 0, so "0" stays "0". Invalid or out-of-range
        /// text is reset to "50".
        /// </summary>
        private void innerWomDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.innerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val -= val > 0 ? 1.00 : 0;

                    this.innerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.innerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Applies the same parse, 0 to 100 range check and "50" fallback as the inner box, but to
        /// the middle box.
        /// </summary>
        private void middleWomTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.middleWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    this.middleWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.middleWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same stepping as the inner up arrow: +1 capped at 100, with a reset to "50" on bad text.
        /// </summary>
        private void middleWomUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.middleWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val += val < 100 ? 1.00 : 0;

                    this.middleWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.middleWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same stepping as the inner down arrow: -1 floored at 0, with a reset to "50" on bad
        /// text.
        /// </summary>
        private void middleWomDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.middleWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val -= val > 0 ? 1.00 : 0;

                    this.middleWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.middleWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Applies the same parse, range check and "50" fallback as the inner box, but to the outer
        /// box.
        /// </summary>
        private void outerWomTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.outerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    this.outerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.outerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the outer box up by 1, up to 100, and resets it to "50" when the text does not
        /// parse into range.
        /// </summary>
        private void outerWomUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.outerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val += val < 100 ? 1.00 : 0;

                    this.outerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.outerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Steps the outer box down by 1, down to 0, and resets it to "50" when the text does not
        /// parse into range.
        /// </summary>
        private void outerWomDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Double val = 0;
                if (double.TryParse(this.outerWomTextBox.Text.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out val) && val >= 0 && val <= 100)
                {
                    val -= val > 0 ? 1.00 : 0;

                    this.outerWomTextBox.Text = val.ToString("N0");
                }
                else
                {
                    this.outerWomTextBox.Text = "50";
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// A left click that reaches the control itself clears the default-interface tick, in the
        /// same way that changing the interface row does.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.defautlInterfaceCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens a single-folder picker. The box and its tooltip change only when the user confirms
        /// with OK, so cancelling keeps the previous folder or the Home_49 text.
        /// </summary>
        private void selectFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                dlg.IsFolderPicker = true;
                dlg.Multiselect = false;

                if (dlg.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    this.txtFolderNamePrintScreen.Text = dlg.FileName;
                    this.txtFolderNamePrintScreen.ToolTip = dlg.FileName;
                }
                // Runs whether the dialog was confirmed or cancelled, and brings the settings
                // window back to the foreground.
                this.mainWindow.SettingsWindow.Activate();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Removes every character except ASCII letters, digits, dot and underscore. For example,
        /// "my file-1.png" becomes "myfile1.png".
        /// </summary>
        public string RemoveSpecialChars(string input)
        {
            return Regex.Replace(input, "[^0-9a-zA-Z\\._]", string.Empty);
        }


        #endregion
    }
}
