/*
 * Builds the list of conditions for an advanced alert. A combo of ten localized condition names
 * picks which condition editor is created inside ucConditionsType, and the edit icon on a list row
 * opens an editor for that row's existing Condition. Each editor is given this control, and the
 * public AddCondition, RemoveCondition and ShowAddTrigger update the bound list and the panels.
 * conditions is the collection bound to listBoxConditionsType. ResetConditionsList and
 * PopulateConditionsList replace it and rebind it. Three panels (addTrigerGrid, gridAdvanced,
 * gridSelectTrigger) are toggled to move between the add button, choosing a type and editing, and
 * every method logs exceptions through wtFactory.Logger instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;
using Condition = OBRETIX.Core.TO.Alerts.Condition;
using OBRETIX.WPFApp.Strings;
using OBRETIX.WPFApp.UserControls.Alerts;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for UCAlertAdvanced.xaml
    /// </summary>
    public partial class UCAlertAdvanced : UserControl
    {
        /// <summary>
        /// Passed into every editor this control creates, and supplies the Logger used in every
        /// catch block.
        /// </summary>
        private Factory wtFactory;
        private UCAlerts ucAlerts;
        /// <summary>
        /// Display names for cmbConditions, whose order must match the index branches in
        /// cmbConditions_SelectionChanged.
        /// </summary>
        private List<string> lstConditions;
        /// <summary>
        /// Replaced, not cleared, by ResetConditionsList and PopulateConditionsList, so
        /// listBoxConditionsType must be rebound each time it is reassigned.
        /// </summary>
        private ObservableCollection<Condition> conditions;

        /// <summary>
        /// If anything after InitializeComponent throws, the error is only logged and the lists may
        /// stay null, which leaves the combo and list box unbound.
        /// </summary>
        public UCAlertAdvanced(Factory wtFactory, UCAlerts ucAlerts)
        {
            InitializeComponent();
            try
            {
                this.wtFactory = wtFactory;
                this.ucAlerts = ucAlerts;
                this.lstConditions = new List<string>();
                // Insertion order defines the combo indices 0 to 9: inserting or reordering a
                // string shifts every index-to-editor mapping in cmbConditions_SelectionChanged.
                this.lstConditions.Add(Strings.Strings.Alert_34);
                this.lstConditions.Add(Strings.Strings.Alert_35);
                this.lstConditions.Add(Strings.Strings.Alert_36);
                this.lstConditions.Add(Strings.Strings.Alert_37);
                this.lstConditions.Add(Strings.Strings.Alert_38);
                this.lstConditions.Add(Strings.Strings.Alert_39);
                this.lstConditions.Add(Strings.Strings.Alert_40);
                this.lstConditions.Add(Strings.Strings.Alert_41);
                this.lstConditions.Add(Strings.Strings.Alert_42);
                this.lstConditions.Add(Strings.Strings.Alert_43);
                this.conditions = new ObservableCollection<Condition>();
                listBoxConditionsType.ItemsSource = conditions;

                cmbConditions.ItemsSource = this.LstConditions;
            }
            catch (Exception ex)
            {
                // The logged location is built from the declaring type's full name plus the method
                // name, and the exception is swallowed after logging.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Moves from the add button to the type picker: the combo panel is shown and the add
        /// button is hidden.
        /// </summary>
        private void addTrigger_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.gridAdvanced.Visibility = Visibility.Visible;
                this.gridSelectTrigger.Visibility = Visibility.Visible;
                this.addTrigerGrid.Visibility = Visibility.Hidden;                
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switching back to simple alert mode is handled by the parent UCAlerts.
        /// </summary>
        private void simpleAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ucAlerts.ShowAlertSimple();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Maps the combo index to a new, empty editor each time, so changing the selection
        /// discards the editor shown before it. Index -1, which ShowAddTrigger sets, falls to the
        /// last branch and empties the host.
        /// </summary>
        private void cmbConditions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbConditions.SelectedIndex == 0) //Market Pre-Live
                {
                    // The two market editors also need the parent's EventType.Id, for example to
                    // look up markets for that sport.
                    this.ucConditionsType.Content = new UCAlertAdvancedMarketPreLive(wtFactory, this.ucAlerts.EventType.Id, this);
                }
                else if (this.cmbConditions.SelectedIndex == 1) //Favourite
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedFavourite(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 2) // Minutes
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedMinutes(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 3) // Goals Scored
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedGoalsScored(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 4) // Goals Difference
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedGoalsDifference(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 5) // Correct Score
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedCorrectScore(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 6) // First Score
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedFirstScore(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 7) // First Red Card
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedFirstRedCard(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 8) // Favourite Result
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedFavouriteResult(wtFactory, this);
                }
                else if (this.cmbConditions.SelectedIndex == 9) //Market Live
                {
                    this.ucConditionsType.Content = new UCAlertAdvancedMarketLive(wtFactory, this.ucAlerts.EventType.Id, this);
                }
                else
                {
                    this.ucConditionsType.Content = null;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Reopens an existing condition: the editor is chosen from the row's ConditionsType rather
        /// than the combo, and it is built with the Condition so it starts filled in.
        /// </summary>
        private void editCondition_MouseLeftButton(object sender, MouseButtonEventArgs e)
        {
            try 
            {
                // Ignores clicks whose sender is not an Image bound to a Condition, so nothing
                // changes for other elements.
                if (sender != null && sender is Image && ((Image)sender).DataContext is Condition)
                {
                    Condition condition = (Condition)((Image)sender).DataContext;
                    this.addTrigerGrid.Visibility = Visibility.Hidden;
                    this.gridAdvanced.Visibility = Visibility.Visible;
                    // The type picker stays hidden while editing, so the condition's type cannot
                    // be switched from here.
                    this.gridSelectTrigger.Visibility = Visibility.Hidden;
                    // Uses the same editors as the combo indices, for example
                    // GoalsScoredHomeAndAway opens the correct-score editor and RedCards opens the
                    // first-red-card editor. Any other type leaves the host empty.
                    if (condition.ConditionsType == Conditions.MarketPreLive)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedMarketPreLive(wtFactory, this.ucAlerts.EventType.Id, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.FavoriteOdd)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedFavourite(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.MinutesMatchLive)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedMinutes(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.GoalsScoredTotal)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedGoalsScored(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.GoalsScoredDifference)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedGoalsDifference(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.GoalsScoredHomeAndAway)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedCorrectScore(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.GoalsScoredFirst)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedFirstScore(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.RedCards)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedFirstRedCard(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.FavoriteResult)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedFavouriteResult(wtFactory, condition, this);
                    }
                    else if (condition.ConditionsType == Conditions.MarketLive)
                    {
                        this.ucConditionsType.Content = new UCAlertAdvancedMarketLive(wtFactory, this.ucAlerts.EventType.Id, condition, this);
                    }
                    else
                    {
                        this.ucConditionsType.Content = null;
                    }
                }                
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Uses the same sender check as editing, then delegates to RemoveCondition, which also
        /// resets the panels.
        /// </summary>
        private void removeCondition_MouseLeftButton(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is Image && ((Image)sender).DataContext is Condition)
                {
                    Condition condition = (Condition)((Image)sender).DataContext;
                    this.RemoveCondition(condition);                   
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        public List<string> LstConditions
        {
            get { return lstConditions; }
        }
        /// <summary>
        /// Returns the current instance. After ResetConditionsList or PopulateConditionsList a new
        /// collection is bound, so a reference taken earlier no longer matches the list box.
        /// </summary>
        public ObservableCollection<Condition> ObsConditions
        {
            get { return conditions; }
        }

        public UCAlerts UCAlerts
        {
            get { return ucAlerts; }
        }

        /// <summary>
        /// Returns the control to its idle state: the editor panel is hidden, the add button is
        /// shown, and no type is selected.
        /// </summary>
        public void ShowAddTrigger()
        {
            try
            {
                this.gridAdvanced.Visibility = Visibility.Hidden;
                this.addTrigerGrid.Visibility = Visibility.Visible;
                // Setting -1 raises SelectionChanged only if an item was selected, and that
                // handler then empties the editor. editCondition does not change the combo, so
                // this may raise no event. For that reason the content is cleared explicitly below.
                this.cmbConditions.SelectedIndex = -1;
                this.ucConditionsType.Content = null;
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }

        /// <summary>
        /// Assigns an Id by type before appending. MarketPreLive always gets 1 and FavoriteOdd gets
        /// 2, and every other type gets 3 plus the count before adding. With two conditions already
        /// listed, a Minutes condition gets 2 + 2 + 1 = 5.
        /// </summary>
        public void AddCondition(Condition condition)
        {
            try
            {
                int i = 0;
                if(condition.ConditionsType == Conditions.MarketPreLive)
                {
                    i = 1;
                }
                else if (condition.ConditionsType == Conditions.FavoriteOdd)
                {
                    i = 2;
                }
                else
                {
                    // Ids are not renumbered on removal. With Ids 3 and 4 listed, removing 3 and
                    // then adding another condition gives 2 + 1 + 1 = 4 again.
                    i = 2 + conditions.Count + 1;
                }
                condition.Id = i;                
                this.conditions.Add(condition);
                // Every add closes the editor and shows the add button again.
                this.ShowAddTrigger();
            }
            catch(Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// If the condition is not in the collection, Remove returns false and the list is
        /// unchanged, but the panels are still reset.
        /// </summary>
        public void RemoveCondition(Condition condition)
        {
            try
            {
                this.conditions.Remove(condition);
                this.ShowAddTrigger();
            }
            catch(Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// A new collection is created instead of clearing the old one, so a collection previously
        /// bound by PopulateConditionsList, such as the edited alert's, keeps its items.
        /// </summary>
        public void ResetConditionsList()
        {
            try
            {
                conditions = new ObservableCollection<Condition>();
                listBoxConditionsType.ItemsSource = conditions;
                this.ShowAddTrigger();
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Only runs in edit mode with an alert loaded, otherwise the current list stays as it is.
        /// The edited alert's own Conditions collection is bound directly, so later AddCondition
        /// and RemoveCondition calls change that alert's collection until ResetConditionsList
        /// replaces it.
        /// </summary>
        public void PopulateConditionsList()
        {
            try
            {
                if (this.ucAlerts.AlertEdit != null && this.ucAlerts.IsEdit)
                {
                    this.conditions = this.ucAlerts.AlertEdit.Conditions;
                    this.listBoxConditionsType.ItemsSource = this.conditions;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
