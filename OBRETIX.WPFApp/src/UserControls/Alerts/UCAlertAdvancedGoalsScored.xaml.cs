/*
 * Edits the total-goals condition, kept as the index of the entry chosen in one combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedGoalsScored.xaml: the total-goals condition.
    /// </summary>
    public partial class UCAlertAdvancedGoalsScored : ConditionEditor
    {
        public UCAlertAdvancedGoalsScored(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        /// <summary>
        /// GoalsScoredTotal tags a new condition and, as an index into LstConditions, gives its
        /// description.
        /// </summary>
        public UCAlertAdvancedGoalsScored(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.GoalsScoredTotal)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbTotalGoalsScored.SelectedIndex = condition.GoalsScoredTotalIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // The only field this editor writes; the others keep -1 on a new condition or their
            // value on an edited one.
            condition.GoalsScoredTotalIndex = this.cmbTotalGoalsScored.SelectedIndex;
        }
    }
}
