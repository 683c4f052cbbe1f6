/*
 * Popup page that keeps its view model in BindingContext, so the getter and setter share the same
 * source as the XAML bindings.
 */
using Mopups.PreBaked.Interfaces;
using RalriTec.Common.UI.Popup;

namespace RalriTec.UI.ClinicalHours.Edit
{
    public partial class ChangeActivityPopupPage 
        : BasePopupPage, IGenericViewModel<ChangeActivityPopupPageViewModel>
    {
        public ChangeActivityPopupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Yields null if BindingContext is unset or holds another type, because the as cast does
        /// not throw.
        /// </summary>
        public ChangeActivityPopupPageViewModel GetViewModel() 
            => BindingContext as ChangeActivityPopupPageViewModel;

        public void SetViewModel(ChangeActivityPopupPageViewModel viewModel) 
            => BindingContext = viewModel;
    }
}
