/*
 * Shows an error message in a popup page run by the prebaked popup service: Show swaps any open
 * error popup for one bound to a new view model, and Hide closes it.
 */
using RalriTec.Common.Data.Helpers;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Error;

public partial class ErrorPopup : BasePopupPage, IGenericViewModel<ErrorPopupViewModel>
{
    public ErrorPopup()
    {
        InitializeComponent();
    }

    public static void Show(string message)
    {
        // Show first asks for any ErrorPopup to close and then pushes the new one; neither call is
        // awaited, so Show returns before either finishes.
        var popupService = ServiceHelper.GetService<IPreBakedMopupService>();
        popupService.PopAsync<ErrorPopup>();

        var newViewModel = new ErrorPopupViewModel(popupService, message);
        popupService.PushAsync<ErrorPopupViewModel, ErrorPopup, bool>(newViewModel);
    }

    public static void Hide()
    {
        ServiceHelper.GetService<IPreBakedMopupService>().PopAsync<ErrorPopup>();
    }

    #region IGenericViewModel implementation

    /// <summary>
    /// GetViewModel and SetViewModel let the popup service attach the view model as the page's
    /// binding context.
    /// </summary>
    public ErrorPopupViewModel GetViewModel()
    {
        return BindingContext as ErrorPopupViewModel;
    }

    public void SetViewModel(ErrorPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    #endregion
}
