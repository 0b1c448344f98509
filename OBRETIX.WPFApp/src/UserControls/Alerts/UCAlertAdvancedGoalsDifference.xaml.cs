/*
 * Edits the goal-difference condition, kept as the index of the entry chosen in one combo box, so
 * the stored value depends on the order of that box's items.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedGoalsDifference.xaml: the goal-difference condition.
    /// </summary>
    public partial class UCAlertAdvancedGoalsDifference : ConditionEditor
    {
        public UCAlertAdvancedGoalsDifference(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedGoalsDifference(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.GoalsScoredDifference)
        {
            InitializeComponent();
            if (condition != null)
            {
                // An edited condition's index is restored; a new one leaves the combo box unset.
                this.cmbTotalGoalsDifference.SelectedIndex = condition.GoalsScoredDifferenceIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // Read on save; -1 when nothing is chosen.
            condition.GoalsScoredDifferenceIndex = this.cmbTotalGoalsDifference.SelectedIndex;
        }
    }
}
