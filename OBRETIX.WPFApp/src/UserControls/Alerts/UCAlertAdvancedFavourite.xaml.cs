/*
 * Edits the condition on the favourite and its odd: which favourite, as a combo box index, and the
 * odd, typed as text.
 */
using OBRETIX.Core;
using OBRETIX.Core.TO.Alerts;

namespace OBRETIX.WPFApp.UserControls.Alerts
{
    /// <summary>
    /// Interaction logic for UCAlertAdvancedFavourite.xaml: the favourite's-odd condition.
    /// </summary>
    public partial class UCAlertAdvancedFavourite : ConditionEditor
    {
        public UCAlertAdvancedFavourite(Factory wtFactory, UCAlertAdvanced ucAlertAdvanced)
            : this(wtFactory, null, ucAlertAdvanced)
        {
        }

        public UCAlertAdvancedFavourite(Factory wtFactory, Condition condition, UCAlertAdvanced ucAlertAdvanced)
            : base(wtFactory, condition, ucAlertAdvanced, Conditions.FavoriteOdd)
        {
            InitializeComponent();
            if (condition != null)
            {
                this.cmbSelectFavourite.SelectedIndex = condition.FavouriteIndex;
                this.favouriteOddTextBox.Text = condition.FavouriteOdd.ToString();
            }
        }

        protected override void Fill(Condition condition)
        {
            condition.FavouriteIndex = this.cmbSelectFavourite.SelectedIndex;
            // Text that is not a number throws here; save_MouseLeftButtonDown logs it, and the
            // editor stays open.
            condition.FavouriteOdd = ToDouble(this.favouriteOddTextBox.Text);
        }
    }
}
