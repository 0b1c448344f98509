using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// What the condition editors of UCAlertAdvanced share. Save adds a new condition to the
    /// trigger list, with every field the editor does not set at -1 (none), or changes an edited
    /// one in place; save and cancel both return the list to its add link.
    /// </summary>
    public class ConditionEditor : UserControl
    {
        private readonly UCAlertAdvanced ucAlertAdvanced;
        private readonly Conditions conditionsType;

        protected ConditionEditor(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced, Conditions conditionsType)
        {
            this.WtFactory = wtFactory;
            this.EditedCondition = condition;
            this.ucAlertAdvanced = ucAlertAdvanced;
            this.conditionsType = conditionsType;
        }

        protected Factory WtFactory { get; }

        /// <summary>
        /// The condition being edited; null for a new one.
        /// </summary>
        protected Condition EditedCondition { get; }

        /// <summary>
        /// Writes the editor's fields into the condition.
        /// </summary>
        protected virtual void Fill(Condition condition)
        {
        }

        /// <summary>
        /// Decimals are typed with a comma or a dot, as in the simple editor.
        /// </summary>
        protected static double ToDouble(string text)
        {
            return Convert.ToDouble(text.Replace(",", "."), CultureInfo.InvariantCulture);
        }

        protected void save_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The description is the type's caption, LstConditions being in Conditions order.
                Condition condition = this.EditedCondition ?? new Condition(-1, 0, null, 0, -1, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, null, 0, -1, 0, -1,
                    this.conditionsType, this.ucAlertAdvanced.LstConditions[(int)this.conditionsType], 0);
                this.Fill(condition);
                if (this.EditedCondition == null)
                {
                    this.ucAlertAdvanced.AddCondition(condition);
                }
                else
                {
                    this.ucAlertAdvanced.ShowAddTrigger();
                }
            }
            catch (Exception ex)
            {
                this.WtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        protected void cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ucAlertAdvanced.ShowAddTrigger();
            }
            catch (Exception ex)
            {
                this.WtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }
    }
}
