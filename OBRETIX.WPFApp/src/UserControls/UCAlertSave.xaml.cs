/*
 * The control is the save/cancel strip of the alert editor. It checks the name typed into
 * alertNameTextBox and then either adds a new Filter to wtFactory.UserOptions.Alerts or updates
 * the Filter being edited. After a successful save it resets the owning UCAlerts and hides the
 * options interface through its HomeWindow. All mode state lives in that UCAlerts: IsSimpleAlert
 * chooses between the simple-condition path (UcAlertSimple) and the advanced path
 * (SaveAlertAdvanced), and IsEdit with AlertEdit chooses between create and update. A mouse click
 * on save and the Return key on it run the same decision tree, and every handler logs any
 * exception through wtFactory.Logger instead of letting it escape.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using WT.Util;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls
{
    public partial class UCAlertSave : UserControl
    {
        #region fields
        /// <summary>
        /// Supplies UserOptions.Alerts, the list that names are checked against and new alerts go
        /// into, and the Logger used by every catch block.
        /// </summary>
        Factory wtFactory = null;
        /// <summary>
        /// Owning editor holding the mode flags, the alert under edit, the child editors and the
        /// windows; the constructor does not check it for null, and only SelectNameAlert tests it
        /// before use.
        /// </summary>
        UCAlerts ucAlerts = null;
        #endregion

        #region constructor
        /// <summary>
        /// Both references are stored for the lifetime of the control; handlers read them on every
        /// event rather than caching any of their state.
        /// </summary>
        public UCAlertSave(Factory wtFactory, UCAlerts ucAlerts)
        {
            this.InitializeComponent();
            this.wtFactory = wtFactory;
            this.ucAlerts = ucAlerts;
        }
        #endregion

        #region event handler 
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Simple mode first commits the condition editor and stops on a live or pre-live error.
        /// Otherwise the name rules apply: a new alert needs more than 3 characters and a name no
        /// existing alert has. An edit accepts the same rule or the unchanged original name.
        /// Success resets the editor, clears AlertEdit and IsEdit and hides the options interface;
        /// failure shows Msg_42 and leaves everything as it was.
        /// </summary>
        private void saveButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(ucAlerts.IsSimpleAlert)
                {
                    // Condition changes are committed before the error flags on the next line are
                    // read, and either flag being set blocks the whole save with Msg_37.
                    ucAlerts.UcAlertSimple.SaveCondition();
                    if (ucAlerts.UcAlertSimple.HasConditionErrorLive || ucAlerts.UcAlertSimple.HasConditionErrorPreLive)
                    {
                        //Kondisi mempunyai error
                        ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_37, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);                        
                    }
                    else
                    {
                        if (ucAlerts.IsEdit == false)
                        {
                            // Length > 3 means at least four characters: "abc" is rejected, "abcd"
                            // passes. The duplicate test is exact, case-sensitive string equality,
                            // so "Goals" and "goals" can both exist. A short name and a duplicate
                            // name both produce the same Msg_42.
                            if (alertNameTextBox.Text.Length > 3 && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                            {
                                // SaveAlert inserts the new Filter at index 0, and only then is
                                // the editor state cleared, so the name and lists are read while
                                // still filled in.
                                SaveAlert();
                                ucAlerts.ResetAlert();
                                ucAlerts.AlertEdit = null;
                                ucAlerts.IsEdit = false;
                                ucAlerts.HomeWindow.HideInterfaceOptions();
                            }
                            else
                            {
                                ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                            }
                        }
                        else
                        {
                            // In edit mode the four-character minimum is checked first, before
                            // deciding between rename and keep-name.
                            if (alertNameTextBox.Text.Length > 3)
                            {
                                // Rename case: the new name differs from the original and no
                                // alert, including the edited one, already uses it.
                                if (alertNameTextBox.Text != ucAlerts.AlertEdit.Name && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                                {
                                    // The stored alert is found by the original name kept in
                                    // AlertEdit, not by reference. If no alert has that name, Item
                                    // is null, the next line throws, and the catch block logs it
                                    // with nothing saved.
                                    Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                    Item.Name = alertNameTextBox.Text;
                                    // Both competitions and conditions are taken from the child
                                    // editors at this moment, so their current contents replace
                                    // what the alert held.
                                    Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;
                                    Item.Conditions = ucAlerts.UcAlertSimple.LstConditions;

                                    ucAlerts.ResetAlert();
                                    ucAlerts.AlertEdit = null;
                                    ucAlerts.IsEdit = false;
                                    ucAlerts.HomeWindow.HideInterfaceOptions();
                                }
                                else if (alertNameTextBox.Text == ucAlerts.AlertEdit.Name)
                                {
                                    Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                    Item.Name = alertNameTextBox.Text;
                                    Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;
                                    Item.Conditions = ucAlerts.UcAlertSimple.LstConditions;

                                    ucAlerts.ResetAlert();
                                    ucAlerts.AlertEdit = null;
                                    ucAlerts.IsEdit = false;
                                    ucAlerts.HomeWindow.HideInterfaceOptions();
                                }
                                else
                                {
                                    // Reached when the new name differs from the original but
                                    // another alert already uses it.
                                    ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                                }
                            }
                            else
                            {
                                // Reached when the edited name is three characters or fewer.
                                ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                            }
                        }
                    }
                }
                else
                {
                    // Advanced mode skips the condition error check; building and storing the
                    // alert is left to SaveAlertAdvanced on UCAlerts.
                    if (ucAlerts.IsEdit == false)
                    {
                        if (alertNameTextBox.Text.Length > 3 && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                        {
                            ucAlerts.SaveAlertAdvanced();
                            ucAlerts.ResetAlert();
                            // Unlike the simple path, the advanced path switches the editor back
                            // to the simple view after the reset, so the next alert starts in
                            // simple mode.
                            ucAlerts.ShowAlertSimple();
                            ucAlerts.AlertEdit = null;
                            ucAlerts.IsEdit = false;
                            ucAlerts.HomeWindow.HideInterfaceOptions();
                        }
                        else
                        {
                            ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                        }
                    }
                    else
                    {
                        if (alertNameTextBox.Text.Length > 3)
                        {
                            // The advanced rename updates only Name and Competitions; the alert's
                            // Conditions are left as they were.
                            if (alertNameTextBox.Text != ucAlerts.AlertEdit.Name && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                            {
                                Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                Item.Name = alertNameTextBox.Text;
                                Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;

                                ucAlerts.ResetAlert();
                                ucAlerts.ShowAlertSimple();
                                ucAlerts.AlertEdit = null;
                                ucAlerts.IsEdit = false;
                                ucAlerts.HomeWindow.HideInterfaceOptions();
                            }
                            else if (alertNameTextBox.Text == ucAlerts.AlertEdit.Name)
                            {
                                // With the name unchanged, only Competitions is written back in
                                // advanced mode.
                                Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;

                                ucAlerts.ResetAlert();
                                ucAlerts.ShowAlertSimple();
                                ucAlerts.AlertEdit = null;
                                ucAlerts.IsEdit = false;
                                ucAlerts.HomeWindow.HideInterfaceOptions();
                            }
                            else
                            {
                                ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                            }
                        }
                        else
                        {
                            ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log key is the declaring type's full name, a space, then the method name,
                // e.g. the type name followed by " saveButton_MouseLeftButtonDown". The exception
                // is swallowed, so the editor stays in whatever state it reached, including any
                // alert already inserted.
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Cancel writes nothing to UserOptions.Alerts. It hides the interface, clears the editor,
        /// restores the advanced editor's add-trigger view, drops the edit state and returns to the
        /// simple view.
        /// </summary>
        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ucAlerts.HomeWindow.HideInterfaceOptions();
                ucAlerts.ResetAlert();
                ucAlerts.UcAlertAdvanced.ShowAddTrigger();
                ucAlerts.AlertEdit = null;
                ucAlerts.IsEdit = false;
                ucAlerts.ShowAlertSimple();
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Builds a simple alert from the typed name, UCAlerts.EventType, the selected competitions
        /// and the simple editor's conditions, then puts it first in the alerts list.
        /// </summary>
        private void SaveAlert()
        {
            try
            {
                MatchedRange mr = new MatchedRange(0.0, double.MaxValue);
                var conditions = ucAlerts.UcAlertSimple.LstConditions;
                // The positional arguments after the competitions are fixed values passed as
                // written. The object initializer marks the Filter as editable, as an alert and as
                // a simple alert, and attaches the condition list.
                var alert = new Filter(alertNameTextBox.Text, ucAlerts.EventType, ucAlerts.UcCompetitions.LstCompetitions, "Conditions", 0, 1, 2, OddsVisibility.BACK, mr, MarketVisibility.INPLAY, false, false, true, false) { IsEditable = true, Conditions = conditions, IsAlert = true, IsSimpleAlert = true };
                // Inserting at index 0 places the newest alert ahead of older ones in list order.
                // If anything here throws, the catch below logs it and the caller still goes on to
                // reset and hide the editor.
                wtFactory.UserOptions.Alerts.Insert(0, alert);
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Keyboard twin of saveButton_MouseLeftButtonDown with the same decision tree and
        /// messages, so a rule changed in one handler must be changed in the other as well.
        /// </summary>
        private void saveButton_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Only the Return key triggers a save; every other key passes through with no
                // effect.
                if (e.Key == Key.Return)
                {
                    if (ucAlerts.IsSimpleAlert)
                    {
                        ucAlerts.UcAlertSimple.SaveCondition();
                        if (ucAlerts.UcAlertSimple.HasConditionErrorLive || ucAlerts.UcAlertSimple.HasConditionErrorPreLive)
                        {
                            //Kondisi mempunyai error
                            ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_37, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                        }
                        else
                        {
                            if (ucAlerts.IsEdit == false)
                            {
                                // Same create rule as the mouse path: more than three characters
                                // and no exact name match in UserOptions.Alerts.
                                if (alertNameTextBox.Text.Length > 3 && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                                {
                                    SaveAlert();
                                    ucAlerts.ResetAlert();
                                    ucAlerts.AlertEdit = null;
                                    ucAlerts.IsEdit = false;
                                    ucAlerts.HomeWindow.HideInterfaceOptions();
                                }
                                else
                                {
                                    ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                                }
                            }
                            else
                            {
                                if (alertNameTextBox.Text.Length > 3)
                                {
                                    // Rename accepted only when the name is new to the whole list;
                                    // the edited alert is then found by its old name.
                                    if (alertNameTextBox.Text != ucAlerts.AlertEdit.Name && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                                    {
                                        Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                        Item.Name = alertNameTextBox.Text;
                                        Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;
                                        Item.Conditions = ucAlerts.UcAlertSimple.LstConditions;

                                        ucAlerts.ResetAlert();
                                        ucAlerts.AlertEdit = null;
                                        ucAlerts.IsEdit = false;
                                        ucAlerts.HomeWindow.HideInterfaceOptions();
                                    }
                                    else if (alertNameTextBox.Text == ucAlerts.AlertEdit.Name)
                                    {
                                        Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                        Item.Name = alertNameTextBox.Text;
                                        Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;
                                        Item.Conditions = ucAlerts.UcAlertSimple.LstConditions;

                                        ucAlerts.ResetAlert();
                                        ucAlerts.AlertEdit = null;
                                        ucAlerts.IsEdit = false;
                                        ucAlerts.HomeWindow.HideInterfaceOptions();
                                    }
                                    else
                                    {
                                        ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                                    }
                                }
                                else
                                {
                                    ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Advanced create via Return, identical to the click path, including the
                        // switch back to the simple view.
                        if (ucAlerts.IsEdit == false)
                        {
                            if (alertNameTextBox.Text.Length > 3 && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                            {
                                ucAlerts.SaveAlertAdvanced();
                                ucAlerts.ResetAlert();
                                ucAlerts.ShowAlertSimple();
                                ucAlerts.AlertEdit = null;
                                ucAlerts.IsEdit = false;
                                ucAlerts.HomeWindow.HideInterfaceOptions();
                            }
                            else
                            {
                                ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                            }
                        }
                        else
                        {
                            if (alertNameTextBox.Text.Length > 3)
                            {
                                if (alertNameTextBox.Text != ucAlerts.AlertEdit.Name && wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == alertNameTextBox.Text) == null)
                                {
                                    Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                    Item.Name = alertNameTextBox.Text;
                                    Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;

                                    ucAlerts.ResetAlert();
                                    ucAlerts.ShowAlertSimple();
                                    ucAlerts.AlertEdit = null;
                                    ucAlerts.IsEdit = false;
                                    ucAlerts.HomeWindow.HideInterfaceOptions();
                                }
                                else if (alertNameTextBox.Text == ucAlerts.AlertEdit.Name)
                                {
                                    // Unchanged name in advanced mode: only Competitions is
                                    // refreshed, as in the click handler.
                                    Filter Item = wtFactory.UserOptions.Alerts.FirstOrDefault(l => l.Name == ucAlerts.AlertEdit.Name);
                                    Item.Competitions = ucAlerts.UcCompetitions.LstCompetitions;

                                    ucAlerts.ResetAlert();
                                    ucAlerts.ShowAlertSimple();
                                    ucAlerts.AlertEdit = null;
                                    ucAlerts.IsEdit = false;
                                    ucAlerts.HomeWindow.HideInterfaceOptions();
                                }
                                else
                                {
                                    ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                                }
                            }
                            else
                            {
                                // Too-short name while editing an advanced alert gives the same
                                // Msg_42 as every other name failure.
                                ucAlerts.MainWindow.AddMessageWindow(Strings.Strings.Msg_42, WPFApp.Strings.Strings.Msg_02, System.Windows.Forms.MessageBoxButtons.OK, "", "", false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// In edit mode, copies the edited alert's name into the text box, so that saving without
        /// touching the name takes the unchanged-name branch. Outside edit mode the text box keeps
        /// whatever it holds.
        /// </summary>
        public void SelectNameAlert()
        {
            try
            {
                // The && chain short-circuits, so the null test on ucAlerts guards the EventType
                // and IsEdit reads. AlertEdit itself is not tested here; if it is null, the
                // exception is caught and logged.
                if (ucAlerts != null && ucAlerts.EventType != null && ucAlerts.IsEdit)
                {
                    alertNameTextBox.Text = ucAlerts.AlertEdit.Name;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this control's type name and "SelectNameAlert", and
                // the text box is left unchanged.
                wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
