/*
 * Edits the match-minute condition, kept as the index of the entry chosen in one combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedMinutes.xaml: the match-minute condition.
    /// </summary>
    public partial class UCAlertAdvancedMinutes : ConditionEditor
    {
        public UCAlertAdvancedMinutes(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        /// <summary>
        /// A null condition, from the shorter constructor, means a new condition that save adds to
        /// the trigger list.
        /// </summary>
        public UCAlertAdvancedMinutes(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.MinutesMatchLive)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbMinutesMatchLive.SelectedIndex = condition.MinutesMatchLiveIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // -1 when nothing is chosen.
            condition.MinutesMatchLiveIndex = this.cmbMinutesMatchLive.SelectedIndex;
        }
    }
}
