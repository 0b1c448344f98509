/*
 * Lets the user pick favorite event types from an available list and set their order, changing the
 * shared Factory collections in place. The constructor rebuilds ListEventTypesFavorites from
 * UserOptions.EventTypeFavorites and numbers each matching item in ListEventTypesTemp by its place
 * in that saved list. Clicks in the available list flip IsSelected and set SelectedPosition from
 * the selectedPosition counter, so Add_Click can append the marked items in the order they were
 * picked. The favorites list has its own IsSelectedToRemove flag, which remove_Click acts on, and
 * two toggle images show whether every row of each list is marked.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using static OBRETIX.WPFApp.Strings.Strings;

namespace OBRETIX.WPFApp.UserControls
{
    public partial class FavSportsUserControl
    {
        /// <summary>
        /// The Factory is also the DataContext, so changes to its lists and items here are what the
        /// bound views show.
        /// </summary>
        private Factory wtFactory;
        private MainWindow mainWindow;
        /// <summary>
        /// Counter for the next selection number. The constructor starts it at the number of
        /// favorites, so with three favorites the next picked item gets 4. Handlers raise it when
        /// an item is marked and lower it when one is unmarked.
        /// </summary>
        private int selectedPosition;
        public FavSportsUserControl(Factory wtFactory, MainWindow mainWindow)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;
                DataContext = this.wtFactory;
                // Emptied before refilling, so building the control again does not add the same
                // favorites twice.
                this.wtFactory.ListEventTypesFavorites.Clear();
                this.mainWindow = mainWindow;
                foreach (var item in this.wtFactory.ListEventTypesTemp)
                {
                    if (this.wtFactory.UserOptions.EventTypeFavorites.Contains(item.Id))
                    {
                        // Positions start at 1: an Id at index 0 of EventTypeFavorites gets
                        // SelectedPosition 1. Items whose Id is not in that list keep whatever
                        // SelectedPosition they already had.
                        item.SelectedPosition = this.wtFactory.UserOptions.EventTypeFavorites.IndexOf(item.Id) + 1;
                    }
                }
                // The second pass walks the items by the positions just set, so favorites are
                // added in their saved order rather than in the order of ListEventTypesTemp.
                foreach (var item in this.wtFactory.ListEventTypesTemp.OrderBy(l => l.SelectedPosition))
                {
                    if (this.wtFactory.UserOptions.EventTypeFavorites.Contains(item.Id))
                    {
                        this.wtFactory.ListEventTypesFavorites.Add(item);
                    }
                }
                selectedPosition = this.wtFactory.ListEventTypesFavorites.Count;
            }
            catch (Exception ex)
            {
                // Logs the exception under "<full type name> <method name>". Every handler in this
                // control catches and logs the same way.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Only items with SelectedPosition above 0 and IsSelected set are added, in rising
        /// position order. With picks numbered 5 and 4, the one numbered 4 is appended first. The
        /// Contains check skips items that are already favorites. SelectedPosition values and the
        /// counter are left unchanged.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var item in wtFactory.ListEventTypesTemp.OrderBy(l => l.SelectedPosition).Where(l => l.SelectedPosition > 0))
                {
                    if (item.IsSelected)
                    {
                        if (!wtFactory.ListEventTypesFavorites.Contains(item))
                        {
                            wtFactory.ListEventTypesFavorites.Add(item);
                        }
                        // Items that were already favorites are unmarked too, so every marked item
                        // with a position ends up unmarked.
                        item.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void clearSportsAvailable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only marked rows are reset to position 0. Unmarked rows keep their earlier
                // numbers. The select-all image then shows off.
                selectedPosition = 0;
                foreach (var item in wtFactory.ListEventTypesTemp)
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        item.SelectedPosition = selectedPosition;
                    }
                }
                var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png");
                var bi = new BitmapImage(uriSource);
                imgSelectAllSports.Source = bi;
                // Freeze makes the bitmap unchangeable after it is assigned. Every image swap in
                // this control ends with this step.
                bi.Freeze();
            }
            catch (Exception ex) {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

        }

        private void clearSportsFavorites_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clears only the removal marks. Which items are in the favorites list does not
                // change.
                foreach (var item in this.wtFactory.ListEventTypesFavorites)
                {
                    if (item.IsSelectedToRemove)
                    {
                        item.IsSelectedToRemove = false;
                    }
                }
                var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png");
                var bi = new BitmapImage(uriSource);
                imgSelectFavoriteSports.Source = bi;
                bi.Freeze();
            }
            catch (Exception ex) {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }

        }

        /// <summary>
        /// Select-all toggle for the available list. When every item is already marked, it unmarks
        /// all, sets every position and the counter to 0, and shows the off image. An empty list
        /// also takes this branch, since both counts are 0.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (wtFactory.ListEventTypesTemp.Count(l => l.IsSelected) == wtFactory.ListEventTypesTemp.Count)
                {
                    selectedPosition = 0;
                    foreach (var item in wtFactory.ListEventTypesTemp)
                    {
                        item.IsSelected = false;
                        item.SelectedPosition = selectedPosition;
                    }
                    var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png");
                    var bi = new BitmapImage(uriSource);
                    imgSelectAllSports.Source = bi;
                    bi.Freeze();
                }
                else
                {
                    // Numbering continues from the current counter. With the counter at 2 and
                    // three items, the positions become 3, 4 and 5, and items that were already
                    // marked get new numbers too.
                    foreach (var item in wtFactory.ListEventTypesTemp)
                    {
                        item.IsSelected = true;
                        // The counter moves by one per item, and each item takes the next
                        // number as its SelectedPosition.
                        item.SelectedPosition = ++selectedPosition;
                    }
                    var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-on.png");
                    var bi = new BitmapImage(uriSource);
                    imgSelectAllSports.Source = bi;
                    bi.Freeze();
                }

            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Same toggle pattern for the removal marks on favorites. With an empty favorites list
        /// both counts are 0, so the off branch runs. Positions and the counter are not changed.
        /// </summary>
        private void imgSelectFavoriteSports_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (wtFactory.ListEventTypesFavorites.Count(l => l.IsSelectedToRemove) == wtFactory.ListEventTypesFavorites.Count)
                {
                    foreach (var item in this.wtFactory.ListEventTypesFavorites)
                    {
                        item.IsSelectedToRemove = false;
                    }
                    var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png");
                    var bi = new BitmapImage(uriSource);
                    imgSelectFavoriteSports.Source = bi;
                    bi.Freeze();
                }
                else
                {
                    foreach (var item in wtFactory.ListEventTypesFavorites)
                    {
                        item.IsSelectedToRemove = true;
                    }
                    var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-on.png");
                    var bi = new BitmapImage(uriSource);
                    imgSelectFavoriteSports.Source = bi;
                    bi.Freeze();
                }

            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Sets the select-all image from the current IsSelected values: off while any item is
        /// unmarked, on when all are marked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var bitmapOff = new BitmapImage(new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png"));
                var bitmapOn = new BitmapImage(new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-on.png"));
                imgSelectAllSports.Source = wtFactory.ListEventTypesTemp.Count(l => !l.IsSelected) > 0 ? bitmapOff : bitmapOn;
                bitmapOff.Freeze();
                bitmapOn.Freeze();
                // Walks up from the clicked element to its DataGridRow to reach that row's
                // EventTypeFavorite. If no row comes back, reading DataContext throws and the
                // catch logs it.
                var dataGridRow = ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;
                EventTypeFavorite config = (EventTypeFavorite)dataGridRow.DataContext;
                // A marked item gets the raised counter and an unmarked one gets the lowered
                // counter. With the counter at 3, marking stores 4; unmarking stores 2 and leaves
                // the counter at 2.
                config.SelectedPosition = ((EventTypeFavorite)dataGridRow.DataContext).IsSelected ? ++selectedPosition : --selectedPosition;
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Keeps the favorites toggle image in step with the removal marks. It shows off while any
        /// favorite is unmarked, and on when all are marked or the list is empty.
        /// </summary>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var bitmapOff = new BitmapImage(new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png"));
                var bitmapOn = new BitmapImage(new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-on.png"));
                imgSelectFavoriteSports.Source = wtFactory.ListEventTypesFavorites.Count(l => !l.IsSelectedToRemove) > 0 ? bitmapOff : bitmapOn;
                bitmapOff.Freeze();
                bitmapOn.Freeze();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no favorite is marked, a message window is shown instead and the list is left
                // as it is.
                if (wtFactory.ListEventTypesFavorites.Count(l => l.IsSelectedToRemove) > 0)
                {
                    if (wtFactory.ListEventTypesFavorites != null)
                    {
                        // Loops over a ToList copy because removing items from the collection
                        // while looping over it directly would throw.
                        foreach (var item in wtFactory.ListEventTypesFavorites.ToList())
                        {
                            if (item.IsSelectedToRemove)
                            {
                                // Setting the position to 0 means a removed item no longer passes
                                // Add_Click's SelectedPosition > 0 filter until it is numbered
                                // again.
                                item.SelectedPosition = 0;
                                wtFactory.ListEventTypesFavorites.Remove(item);
                            }
                            // Clears the mark on kept items as well. The counter is not lowered
                            // for removed items.
                            item.IsSelectedToRemove = false;
                        }
                        var uriSource = new Uri(@"pack://application:,,,/Velnotix;component/Resources/toogle-off.png");
                        var bi = new BitmapImage(uriSource);
                        imgSelectFavoriteSports.Source = bi;
                        bi.Freeze();
                    }
                }
                else
                {
                    mainWindow.AddMessageWindow(Msg_28, Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cell-click way to mark an item: flips IsSelected on the cell's item and numbers it the
        /// same way CheckBox_Click does. A click whose sender is not a DataGridCell holding an
        /// EventTypeFavorite is ignored.
        /// </summary>
        private void selectSport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is DataGridCell && ((DataGridCell)sender).DataContext is EventTypeFavorite)
                {
                    EventTypeFavorite item = ((EventTypeFavorite)((DataGridCell)sender).DataContext);
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                    }
                    else
                    {
                        item.IsSelected = true;
                    }
                    item.SelectedPosition = item.IsSelected ? ++selectedPosition : --selectedPosition;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Flips the removal mark on the clicked favorite's item. The favorites toggle image is not
        /// updated here.
        /// </summary>
        private void selectSportRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is DataGridCell && ((DataGridCell)sender).DataContext is EventTypeFavorite)
                {
                    EventTypeFavorite item = ((EventTypeFavorite)((DataGridCell)sender).DataContext);
                    if (item.IsSelectedToRemove)
                    {
                        item.IsSelectedToRemove = false;
                    }
                    else
                    {
                        item.IsSelectedToRemove = true;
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
