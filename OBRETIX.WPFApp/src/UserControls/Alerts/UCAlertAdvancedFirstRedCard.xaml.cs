/*
 * Edits the red-card condition, kept as the index of the entry chosen in one combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedFirstRedCard.xaml: the red-card condition.
    /// </summary>
    public partial class UCAlertAdvancedFirstRedCard : ConditionEditor
    {
        public UCAlertAdvancedFirstRedCard(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedFirstRedCard(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.RedCards)
        {
            // InitializeComponent builds cmbRedCards, so it runs before an edited condition's
            // index is restored.
            InitializeComponent();
            if (condition != null)
            {
                this.cmbRedCards.SelectedIndex = condition.RedCardsIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // Runs on save, either on EditedCondition in place or on a new condition whose other
            // fields are -1.
            condition.RedCardsIndex = this.cmbRedCards.SelectedIndex;
        }
    }
}
