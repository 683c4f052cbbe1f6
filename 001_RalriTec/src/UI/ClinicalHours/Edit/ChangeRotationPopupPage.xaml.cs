/*
 * Ties a popup page to its view model through BindingContext: SetViewModel stores the model there
 * and GetViewModel reads it back.
 */
using RalriTec.Common.UI.Popup;

namespace RalriTec.UI.ClinicalHours.Edit
{
    public partial class ChangeRotationPopupPage : BasePopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<ChangeRotationPopupPageViewModel>
    {
        public ChangeRotationPopupPage()
        {
            InitializeComponent();
        }

        public ChangeRotationPopupPageViewModel GetViewModel()
        {
            // Returns null when BindingContext is unset or holds another type, because the cast
            // uses "as".
            return BindingContext as ChangeRotationPopupPageViewModel;
        }

        public void SetViewModel(ChangeRotationPopupPageViewModel viewModel)
        {
            BindingContext = viewModel;
        }
    }
}
