/*
 * Sports picker for the alerts view: a data grid lists the factory's event types, and the row
 * chosen is stored on the owning UCAlerts as EventType. For event type Id "1" a selection
 * repopulates the UCAlertCompetitions and UCAlertSimple panels hosted by UCAlerts, and any other
 * Id is passed to the home window's ShowGenericAlerts. SelectSport sets the grid's index for a new
 * or an edited rule, which then drives the same selection handler.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using OBRETIX.Core;
using OBRETIX.Core.TO;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for UCAlertSports.xaml
    /// Contains the list of sports
    /// </summary>
    public partial class UCAlertSports : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Owning alerts control; this panel reads IsEdit and AlertEdit from it and writes the
        /// chosen EventType back to it.
        /// </summary>
        private UCAlerts ucAlerts;
        public UCAlertSports(Factory wtFactory, UCAlerts ucAlerts)
        {
            this.InitializeComponent();

            this.wtFactory = wtFactory;
            this.ucAlerts = ucAlerts;

            // Item source sports.
            sportsFilterDataGrid.ItemsSource = this.wtFactory.EventTypes;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// A cleared selection yields null, which is stored as EventType and skips the refresh; the
        /// casts expect the hosted contents to be UCAlertCompetitions and UCAlertSimple, and any
        /// other content throws and is logged.
        /// </summary>
        private void sportsFilterDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Get selected sport.
                ucAlerts.EventType = (EventType)sportsFilterDataGrid.SelectedItem;

                // Event type not null.
                if (ucAlerts.EventType != null && ucAlerts.ucCompetitions != null && ucAlerts.ucCompetitions.Content != null)
                {
                    if (ucAlerts.EventType.Id == "1")
                    {
                        ((UCAlertCompetitions)ucAlerts.ucCompetitions.Content).PopulateCompetitions();
                        ((UCAlertSimple)ucAlerts.ucAlertSimple.Content).PopulateMarkets();
                    }
                    else
                    {
                        ucAlerts.HomeWindow.ShowGenericAlerts(ucAlerts.EventType.Id.ToString());
                    }
                }
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }
        /// <summary>
        /// SelectionChanged fires only when the index actually changes, so reselecting the current
        /// row does not repopulate; in edit mode an EventTypeId absent from the list makes
        /// FindIndex return -1, which clears the selection, and with IsEdit true but no AlertEdit
        /// nothing is set.
        /// </summary>
        public void SelectSport()
        {
            try
            {
                // Rule new.
                if (ucAlerts.IsEdit == false)
                {
                    // Select first sport.
                    sportsFilterDataGrid.SelectedIndex = 0;
                }
                else if (ucAlerts.AlertEdit != null)
                {
                    // Select rule edit.
                    sportsFilterDataGrid.SelectedIndex = wtFactory.EventTypes.ToList().FindIndex(l => l.Id == ucAlerts.AlertEdit.EventTypeId);
                }
            }
            catch (Exception error)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + ' ' + MethodBase.GetCurrentMethod().Name.ToString(), error);
            }
        }
    }
}
