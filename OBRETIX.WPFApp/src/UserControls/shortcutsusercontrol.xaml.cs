/*
 * Builds a shortcut-settings panel whose grid edits copies of the user's saved shortcuts, not the
 * saved entries themselves. The constructor fills Factory.ListShortcutTemp with the copies, and
 * every handler reads that list. Clicking a row opens ShorcutWindow modally with the row's
 * description and this control. After the dialog closes, the handler reads the key field, which
 * the public Key property exposes, and only assigns that key to the row if no row already holds
 * it. The activeAll box and the per-row active flags are kept in step in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for ShortcutsUserControl.xaml
    /// </summary>
    public partial class ShortcutsUserControl : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Pending key from the last edit dialog; written only here and through the Key property.
        /// </summary>
        private string key;
        public ShortcutsUserControl(Factory wtFactory)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;

                // A new list is built each time the control is created, and it holds new
                // ShortcutKey objects, so grid edits leave UserOptions.Shortcuts as they were.
                this.wtFactory.ListShortcutTemp = new List<ShortcutKey>();

                foreach (var s in this.wtFactory.UserOptions.Shortcuts)
                {
                    this.wtFactory.ListShortcutTemp.Add(new ShortcutKey(s.Rule, s.Description, s.Key, s.IsActive));
                }
                // Set after the copies are made: the grid's binding reads ListShortcutTemp once.
                this.DataContext = this.wtFactory;

                if (this.wtFactory.UserOptions.AllowShortcut)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = false;
                    // With shortcuts off globally, every copy shows as inactive whatever its saved
                    // flag says.
                    foreach(var sc in this.wtFactory.ListShortcutTemp)
                    {
                        sc.IsActive = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged under this type and method name and are not rethrown.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }

        private void edit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up from the clicked element to its row, so clicks outside any row do
                // nothing.
                DataGridRow r = ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;

                if (r != null)
                {
                    DataGridCell rsp = ToolBox.GetCell(shortcutDataGrid, r, 1);

                    if (rsp != null && rsp.DataContext != null && rsp.DataContext is ShortcutKey)
                    {
                        ShorcutWindow window = new ShorcutWindow(wtFactory, (rsp.DataContext as ShortcutKey).Description, this);
                        // Cleared first: a dialog closed without a key leaves it empty, not null
                        // or the key picked for another row.
                        key = string.Empty;
                        // Modal, so execution resumes only after the dialog closes. By then key
                        // holds whatever was set through Key.
                        window.ShowDialog();
                        // Error marks from an earlier edit are cleared on every row before this
                        // edit is checked.
                        foreach(var s in wtFactory.ListShortcutTemp)
                        {
                            s.IsError = false;
                        }

                        if (key == string.Empty)
                        {
                            // With no key chosen, the row keeps its own key and nothing changes.
                            key = (rsp.DataContext as ShortcutKey).Key;
                        }
                        else 
                        {
                            //Solamente si no hay uno existente con esta tecla se puede asignar
                            if (wtFactory.ListShortcutTemp.Where(l => l.Key == key).Count() > 0)
                            {
                                (rsp.DataContext as ShortcutKey).IsError = true;
                            }

                            // Any row already holding the key, including the edited row, blocks
                            // the change. Example: if A has F2 and B has F3, choosing F3 for A
                            // sets A.IsError and A keeps F2. Choosing F2 for A again is also
                            // flagged.
                            if (wtFactory.ListShortcutTemp.Where(l => l.IsError == true).Count() == 0)
                            {
                                (rsp.DataContext as ShortcutKey).Key = key;
                            }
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
        /// Public so code holding this control, such as the dialog it is passed to, can read or set
        /// the pending key.
        /// </summary>
        public string Key
        {
            get { return key; }
            set
            {
                key = value;
            }
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The net effect is that activeAll is checked when at least one row is active.
                // With an empty list, 0 equals 0, so it ends checked.
                if (wtFactory.ListShortcutTemp.Where(l => l.IsActive == true).Count() == wtFactory.ListShortcutTemp.Count)
                {
                    activeAll.IsChecked = true;
                }
                else if (wtFactory.ListShortcutTemp.Where(l => l.IsActive == true).Count() > 0)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The net effect is that activeAll is unchecked only when every row is inactive.
                // With an empty list it ends unchecked, the opposite of the Checked handler.
                if (wtFactory.ListShortcutTemp.Where(l => l.IsActive == false).Count() == wtFactory.ListShortcutTemp.Count)
                {
                    activeAll.IsChecked = false;
                }
                else if (wtFactory.ListShortcutTemp.Where(l => l.IsActive == false).Count() > 0)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void activeAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (activeAll.IsChecked == true)
                {
                    // Pushes the master box's new state onto the IsActive flag of each row shown
                    // in the grid.
                    foreach (var sc in shortcutDataGrid.Items)
                    {
                        (sc as ShortcutKey).IsActive = true;
                    }
                }
                else
                {
                    foreach (var sc in shortcutDataGrid.Items)
                    {
                       (sc as ShortcutKey).IsActive = false;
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
