/*
 * Edits the condition on home and away goals scored, each kept as the index of the entry chosen in
 * its combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedCorrectScore.xaml: the home-and-away score condition.
    /// </summary>
    public partial class UCAlertAdvancedCorrectScore : ConditionEditor
    {
        public UCAlertAdvancedCorrectScore(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedCorrectScore(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.GoalsScoredHomeAndAway)
        {
            InitializeComponent();
            // The combo boxes exist only after InitializeComponent, so an edited condition's
            // indices are restored after it; a null condition leaves both unset.
            if (condition != null)
            {
                this.cmbHomeScore.SelectedIndex = condition.GoalsScoredHomeIndex;
                this.cmbAwayScore.SelectedIndex = condition.GoalsScoredAwayIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // SelectedIndex is -1 when nothing is chosen, the same none value a new condition
            // starts with.
            condition.GoalsScoredHomeIndex = this.cmbHomeScore.SelectedIndex;
            condition.GoalsScoredAwayIndex = this.cmbAwayScore.SelectedIndex;
        }
    }
}
