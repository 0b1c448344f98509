/*
 * Lets the user pick competitions for the current event type in a DataGrid where each left click
 * toggles a row's selection, and LstCompetitions reads the selected rows back.
 * PopulateCompetitions loads the rows from wtFactory asynchronously. SelectedCompetitions must run
 * after those rows arrive, because it preselects grid Items whose NameAlert matches the
 * competitions of the alert being edited. Exceptions are logged, not rethrown.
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
    /// Interaction logic for UCAlertCompetitions.xaml
    /// </summary>
    public partial class UCAlertCompetitions : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Last list loaded by PopulateCompetitions, and null until the first load completes.
        /// </summary>
        private List<EventType> soccerCompetitions;
        private UCAlerts ucAlerts;

        public UCAlertCompetitions(Factory wtFactory, UCAlerts ucAlerts)
        {
            InitializeComponent();
            this.wtFactory = wtFactory;
            this.ucAlerts = ucAlerts;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Walks up from the clicked element to its DataGridRow and flips that row's selection.
        /// Marking the event handled stops it from routing further, so each click toggles the row
        /// without clearing other selections. Clicks outside a row change nothing.
        /// </summary>
        private void competitionsFilterDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridRow row = ToolBox.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;

                if (row != null)
                {
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void clearAllButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.competitionsAlertDataGrid.UnselectAll();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Clears the grid before the await, so it stays empty while loading. Because this is async
        /// void, callers cannot wait for it: code that reads Items straight after calling it may
        /// run before the list arrives, and load errors are only logged here.
        /// </summary>
        public async void PopulateCompetitions()
        {
            try
            {
                this.competitionsAlertDataGrid.ItemsSource = null;
                this.soccerCompetitions = await this.wtFactory.GetCompetitions(this.ucAlerts.EventType.Id);
                this.competitionsAlertDataGrid.ItemsSource = this.soccerCompetitions;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds a new list from SelectedItems on each read, and Cast throws if any selected item
        /// is not an EventType.
        /// </summary>
        public List<EventType> LstCompetitions
        {
            get { return this.competitionsAlertDataGrid.SelectedItems.Cast<EventType>().ToList(); }
        }

        public List<EventType> SoccerCompetitions
        {
            get { return soccerCompetitions; }
        }

        /// <summary>
        /// Adds matches to the existing selection without clearing it first. Every grid row with
        /// the same NameAlert as an edited competition is selected. If AlertEdit is null, the
        /// resulting exception is caught and logged.
        /// </summary>
        public void SelectedCompetitions()
        {
            try
            {
                if(this.ucAlerts.AlertEdit.Competitions.Count != 0)
                {
                    foreach(EventType eventType in this.ucAlerts.AlertEdit.Competitions)
                    {
                        foreach(EventType et in this.competitionsAlertDataGrid.Items)
                        {
                            if (et.NameAlert == eventType.NameAlert)
                                this.competitionsAlertDataGrid.SelectedItems.Add(et);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
