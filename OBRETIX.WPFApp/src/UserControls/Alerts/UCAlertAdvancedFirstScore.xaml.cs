/*
 * Edits the first-goal condition, kept as the index of the entry chosen in one combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedFirstScore.xaml: the first-goal condition.
    /// </summary>
    public partial class UCAlertAdvancedFirstScore : ConditionEditor
    {
        public UCAlertAdvancedFirstScore(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        /// <summary>
        /// GoalsScoredFirst tags a new condition and, as an index into LstConditions, gives its
        /// description.
        /// </summary>
        public UCAlertAdvancedFirstScore(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.GoalsScoredFirst)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbFirstScore.SelectedIndex = condition.FirstScoreIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // Nothing chosen gives -1, the same none value a new condition starts with.
            condition.FirstScoreIndex = this.cmbFirstScore.SelectedIndex;
        }
    }
}
