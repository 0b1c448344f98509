/*
 * Edits the stake lists and the market-opening choices on local state: the constructor fills two
 * observable collections, the list boxes and the check boxes from UserOptions; the add and remove
 * buttons change whichever collection their Tag's list box shows; and the three properties hand
 * back the edited state as fresh lists or a bool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using OBRETIX.Core;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for ManageStakesUserControl.xaml: the stakes, the ladder stakes and how a
    /// click opens a market. SettingsWindow's save reads them back.
    /// </summary>
    public partial class ManageStakesUserControl : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Bound to stakesListBox; the add and remove handlers reach it only through that list
        /// box's ItemsSource.
        /// </summary>
        private ObservableCollection<double> stakes;
        private ObservableCollection<double> ladderStakes;

        public ManageStakesUserControl(Factory wtFactory)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;

                // Copies, so nothing reaches UserOptions before save.
                this.stakes = new ObservableCollection<double>(this.wtFactory.UserOptions.Stakes);
                this.ladderStakes = new ObservableCollection<double>(this.wtFactory.UserOptions.LadderStakes);
                this.stakesListBox.ItemsSource = this.stakes;
                this.ladderStakesListBox.ItemsSource = this.ladderStakes;
                this.allowLadderStakesCheckBox.IsChecked = this.wtFactory.UserOptions.AllowLadderStakes;

                // Each list's items must sit in the order of its enum's values, since the stored
                // value is cast straight to a position.
                this.marketInAnotherListBox.SelectedIndex = (int)this.wtFactory.UserOptions.Options.WindowMarketInAnotherWindow;
                this.marketInSameListBox.SelectedIndex = (int)this.wtFactory.UserOptions.Options.WindowMarketInSameWindow;
                this.viewInAnotherListBox.SelectedIndex = (int)this.wtFactory.UserOptions.Options.ViewMarketInAnotherWindow;
                this.viewInSameListBox.SelectedIndex = (int)this.wtFactory.UserOptions.Options.ViewMarketInSameWindow;
                this.makeMarketActiveCheckBox.IsChecked = this.wtFactory.UserOptions.Options.WindowMarketActive;
                this.makeViewActiveCheckBox.IsChecked = this.wtFactory.UserOptions.Options.ViewMarketActive;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Each read returns a new list, so a caller cannot change the bound collection through it.
        /// </summary>
        public List<double> LstStakes
        {
            get { return this.stakes.ToList(); }
        }

        public List<double> LadderStakes
        {
            get { return this.ladderStakes.ToList(); }
        }

        public bool AllowLadderStakes
        {
            // A box left indeterminate, whose IsChecked is null, reads as false.
            get { return this.allowLadderStakesCheckBox.IsChecked.GetValueOrDefault(); }
        }

        /// <summary>
        /// Adds the typed stake to the list the button's Tag names. Text that does not parse adds
        /// nothing.
        /// </summary>
        private void addStake_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double stake = 0;
                // A comma is turned into a point before parsing with the invariant culture, so
                // "2,5" and "2.5" both add 2.5; a value already in the list is added again.
                if (double.TryParse(this.newStakeTextBox.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stake))
                {
                    ((ObservableCollection<double>)((ListBox)((Button)sender).Tag).ItemsSource).Add(stake);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void removeStake_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag holds the list box it acts on, so one handler serves both
                // lists.
                ListBox listBox = (ListBox)((Button)sender).Tag;
                // Nothing happens with no selection; RemoveAt by the selected index removes that
                // entry even when an equal stake appears earlier in the list.
                if (listBox.SelectedItem != null)
                {
                    ((ObservableCollection<double>)listBox.ItemsSource).RemoveAt(listBox.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
