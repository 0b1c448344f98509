/*
 * Hosts five child panels (sport, competitions, simple conditions, advanced conditions, and alert
 * name) in content slots, and gives each one the shared factory and a reference back to this
 * control. The control switches between the simple and advanced panels, puts every panel back to
 * its defaults, loads an existing alert into the panels for editing, and builds an advanced alert
 * that it inserts into the user's alert list. Outside edit mode, the IsSimpleAlert flag records
 * which of the two condition panels is showing. Each action method catches any exception and logs
 * it under the class and method name, so a failure ends that action at the step that threw.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;
using Condition = OBRETIX.Core.TO.Alerts.Condition;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for UCAlerts.xaml
    /// </summary>
    public partial class UCAlerts : UserControl
    {
        /// <summary>
        /// Shared with every child panel; its Logger receives caught exceptions and its
        /// UserOptions.Alerts list receives saved advanced alerts.
        /// </summary>
        private Factory wtFactory;
        /// <summary>
        /// Set only through the EventType property; SaveAlertAdvanced passes it as the new filter's
        /// event type.
        /// </summary>
        private EventType eventType;
        private HomeWindow homeWindow;
        /// <summary>
        /// When true, ShowAlertSimple and ShowAlertAdvanced do nothing, so the panel already
        /// showing stays in place during an edit.
        /// </summary>
        private bool isEdit;
        private Filter alertEdit;
        private MainWindow mainWindow;

        /// <summary>
        /// Starts true in the constructor; it changes only when a Show method runs outside edit
        /// mode.
        /// </summary>
        private bool isSimpleAlert;

        #region View.Xaml

        /// <summary>
        /// InitializeComponent must run first, because the content slots the child panels go into
        /// are created by the XAML.
        /// </summary>
        public UCAlerts(Factory wtFactory
            , HomeWindow homeWindow
            , bool isEdit
            , Filter alertEdit
            , MainWindow mainWindow)
        {
            InitializeComponent();

            // The fields are assigned before the child panels are built, so any child constructor
            // that reads this control's properties through the passed reference finds them set.
            this.wtFactory = wtFactory;
            this.homeWindow = homeWindow;
            this.isEdit = isEdit;
            this.alertEdit = alertEdit;
            this.mainWindow = mainWindow;

            // Only sets the flag; which condition panel is visible at start comes from the XAML,
            // not from this line.
            this.isSimpleAlert = true;

            // Each panel gets this control as its owner, and the typed properties below are how
            // code reaches the panels later.
            ucSports.Content = new UCAlertSports(this.wtFactory, this);
            ucCompetitions.Content = new UCAlertCompetitions(this.wtFactory, this);
            ucAlertSimple.Content = new UCAlertSimple(this.wtFactory, this);
            ucAlertSave.Content = new UCAlertSave(this.wtFactory, this);
            ucAlertAdvanced.Content = new UCAlertAdvanced(this.wtFactory, this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion View.Xaml

        #region Properties

        public EventType EventType
        {
            get { return eventType; }

            set { eventType = value; }
        }

        /// <summary>
        /// The panel properties unwrap their slots with a direct cast; putting other content into a
        /// slot makes the getter throw InvalidCastException, and an empty slot returns null.
        /// </summary>
        public UCAlertCompetitions UcCompetitions
        {
            get { return (UCAlertCompetitions)ucCompetitions.Content; }
            set { ucCompetitions.Content = value; }
        }

        public UCAlertSimple UcAlertSimple
        {
            get { return (UCAlertSimple)ucAlertSimple.Content; }
            set { ucAlertSimple.Content = value; }
        }

        public UCAlertAdvanced UcAlertAdvanced
        {
            get { return (UCAlertAdvanced)ucAlertAdvanced.Content; }
            set { ucAlertAdvanced.Content = value; }
        }

        public UCAlertSports UcSports
        {
            get { return (UCAlertSports)ucSports.Content; }
            set { ucSports.Content = value; }
        }

        public UCAlertSave UcAlertSave
        {
            get { return (UCAlertSave)ucAlertSave.Content; }
            set { ucAlertSave.Content = value; }
        }

        public HomeWindow HomeWindow
        {
            get { return homeWindow; }
            set { homeWindow = value; }
        }

        public MainWindow MainWindow
        {
            get { return mainWindow; }
            set { mainWindow = value; }
        }

        public bool IsEdit
        {
            get { return isEdit; }
            set { isEdit = value; }
        }

        public Filter AlertEdit
        {
            get { return alertEdit; }
            set { alertEdit = value; }
        }

        public bool IsSimpleAlert
        {
            get { return isSimpleAlert; }
            set { isSimpleAlert = value; }
        }

        #endregion Properties

        /// <summary>
        /// Returns every panel to its defaults, and skips any slot that has no content. Combo boxes
        /// go to their last item, odds boxes to "1.01", and matched amounts to "0".
        /// </summary>
        public void ResetAlert()
        {
            try
            {
                //Reset fields
                if (ucSports.Content != null)
                {
                    ((UCAlertSports)ucSports.Content).sportsFilterDataGrid.SelectedIndex = 0;
                }

                // Setting the selected item to null leaves no competition selected.
                if (ucCompetitions.Content != null)
                {
                    ((UCAlertCompetitions)ucCompetitions.Content).competitionsAlertDataGrid.SelectedItem = null;
                }

                // Each combo uses Items.Count - 1. With 4 items it selects index 3; with no items
                // the value is -1, which clears the selection.
                if (ucAlertSimple.Content != null)
                {
                    ((UCAlertSimple)ucAlertSimple.Content).cmbSelectFavourite.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbSelectFavourite.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).favouriteOddTextBox.Text = "1.01";
                    ((UCAlertSimple)ucAlertSimple.Content).preLiveMatchedTextBox.Text = "0";
                    ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSignalPreLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSignalPreLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).selectionOddTextBox.Text = "1.01";

                    ((UCAlertSimple)ucAlertSimple.Content).cmbMinutesMatchLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbMinutesMatchLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbTotalGoalsScored.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbTotalGoalsScored.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbTotalGoalsDifference.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbTotalGoalsDifference.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbHomeScore.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbHomeScore.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbAwayScore.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbAwayScore.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbFirstScore.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbFirstScore.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbRedCards.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbRedCards.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbFavouriteResult.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbFavouriteResult.Items.Count - 1;

                    ((UCAlertSimple)ucAlertSimple.Content).cmbMinutesMarketLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbMinutesMarketLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).selectionLiveOddTextBox.Text = "1.01";
                    ((UCAlertSimple)ucAlertSimple.Content).liveMatchedTextBox.Text = "0";
                    ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSignalOddMarketLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSignalOddMarketLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSelectionPreLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbSelectSelectionPreLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbSelectionLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbSelectionLive.Items.Count - 1;
                    ((UCAlertSimple)ucAlertSimple.Content).cmbMarketsLive.SelectedIndex = ((UCAlertSimple)ucAlertSimple.Content).cmbMarketsLive.Items.Count - 1;
                }

                if (ucAlertSave.Content != null)
                {
                    ((UCAlertSave)ucAlertSave.Content).alertNameTextBox.Text = string.Empty;
                }   
                
                // The advanced panel clears its own condition list through its own method.
                if (ucAlertAdvanced.Content != null)
                {
                    ((UCAlertAdvanced)ucAlertAdvanced.Content).ResetConditionsList();
                }

                // Switches back to the simple panel, but only when not editing; in edit mode the
                // current panel stays.
                ShowAlertSimple();
            }

            catch (Exception ex)
            {
                // The log key is the class's full name, a space, and the method name, for example
                // "OBRETIX.WPFApp.UserControls.UCAlerts ResetAlert".
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Loads a simple alert into the panels in this order: sport, competitions, then field
        /// values, then name. A failure in one step skips the steps after it.
        /// </summary>
        public void EditAlert()
        {
            try
            {
                if (ucSports.Content != null)
                {
                    ((UCAlertSports)ucSports.Content).SelectSport();
                }

                if (ucCompetitions.Content != null)
                {
                    ((UCAlertCompetitions)ucCompetitions.Content).SelectedCompetitions();
                }

                if (ucAlertSimple.Content != null)
                {
                    ((UCAlertSimple)ucAlertSimple.Content).SelectedFields();
                }

                if (ucAlertSave.Content != null)
                {
                    ((UCAlertSave)ucAlertSave.Content).SelectNameAlert();
                }
            }

            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Uses the same sport, competitions, then name order as EditAlert, but fills the advanced
        /// panel in place of the simple fields. As in EditAlert, an exception skips the steps after
        /// it.
        /// </summary>
        public void EditAlertAdvanced()
        {
            try
            {
                if (ucSports.Content != null)
                {
                    ((UCAlertSports)ucSports.Content).SelectSport();
                }

                if (ucCompetitions.Content != null)
                {
                    ((UCAlertCompetitions)ucCompetitions.Content).SelectedCompetitions();
                }

                // The list is reset before it is populated, so filling starts from an empty list.
                if (ucAlertAdvanced.Content != null)
                {
                    ((UCAlertAdvanced)ucAlertAdvanced.Content).ResetConditionsList();
                    ((UCAlertAdvanced)ucAlertAdvanced.Content).PopulateConditionsList();
                }

                if (ucAlertSave.Content != null)
                {
                    ((UCAlertSave)ucAlertSave.Content).SelectNameAlert();
                }
            }

            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void ShowAlertSimple()
        {
            try
            {
                // Outside edit mode the simple panel is shown and the advanced one is collapsed.
                // During an edit the call leaves both the panels and IsSimpleAlert unchanged.
                if (!isEdit)
                {
                    ucAlertAdvanced.Visibility = Visibility.Collapsed;
                    ucAlertSimple.Visibility = Visibility.Visible;

                    IsSimpleAlert = true;
                }
            }

            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public void ShowAlertAdvanced()
        {
            try
            {
                // Mirror of ShowAlertSimple, with the advanced panel shown and the flag set to
                // false, and the same edit-mode guard.
                if (!isEdit)
                {
                    ucAlertAdvanced.Visibility = Visibility.Visible;
                    ucAlertSimple.Visibility = Visibility.Collapsed;

                    IsSimpleAlert = false;
                }
            }

            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds an advanced alert from the name box, the current eventType, and the competitions
        /// panel's list, and puts it at the front of the user's alerts. It then clears the advanced
        /// panel. The casts here do no null checks, so a missing panel throws, the exception is
        /// logged, and nothing is inserted.
        /// </summary>
        public void SaveAlertAdvanced()
        {
            try
            {
                // The matched range runs from 0 up to double.MaxValue, so it sets no practical
                // upper limit.
                MatchedRange matchedRange = new MatchedRange(0, double.MaxValue);
                // Takes the advanced panel's condition collection as it is held by that panel, and
                // hands it to the new alert below.
                ObservableCollection<Condition> conditions = ((UCAlertAdvanced)ucAlertAdvanced.Content).ObsConditions;

                // The literal "Conditions" and the fixed numeric and visibility arguments are
                // passed as written; the alert's name comes straight from the text box, and an
                // empty name is not checked.
                Filter alert = new Filter(((UCAlertSave)ucAlertSave.Content).alertNameTextBox.Text, eventType, ((UCAlertCompetitions)ucCompetitions.Content).LstCompetitions, "Conditions"
                    , 0, 1, 2, OddsVisibility.ODDS_VISIBLE, matchedRange, MarketVisibility.ALL, false, false, true, false);
                // These flags mark the filter as an editable alert built from advanced conditions
                // rather than simple fields.
                alert.IsEditable = true;
                alert.Conditions = conditions;
                alert.IsAlert = true;
                alert.IsSimpleAlert = false;

                // Inserting at index 0 puts the newest alert first in the user's list.
                wtFactory.UserOptions.Alerts.Insert(0, alert);

                ((UCAlertAdvanced)ucAlertAdvanced.Content).ResetConditionsList();
            }

            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
