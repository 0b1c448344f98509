/*
 * Edits the condition on the favourite's result, kept as the index of the entry chosen in one
 * combo box.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedFavouriteResult.xaml: the favourite's-result condition.
    /// </summary>
    public partial class UCAlertAdvancedFavouriteResult : ConditionEditor
    {
        public UCAlertAdvancedFavouriteResult(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        /// <summary>
        /// A null condition, passed by the shorter constructor, marks a new one: the combo box is
        /// not preset, and save adds rather than updates.
        /// </summary>
        public UCAlertAdvancedFavouriteResult(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.FavoriteResult)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbFavouriteResult.SelectedIndex = condition.FavouriteResultIndex;
            }
        }

        protected override void Fill(Condition condition)
        {
            // Nothing chosen is written as -1.
            condition.FavouriteResultIndex = this.cmbFavouriteResult.SelectedIndex;
        }
    }
}
