/*
 * Success counterpart of the info popup: one popup at a time, closed automatically after
 * autoCloseDelayMs.
 */
using RalriTec.Common.Data.Helpers;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Success;

public partial class SuccessPopup : BasePopupPage, IGenericViewModel<SuccessPopupViewModel>
{
    private static SuccessPopupViewModel _current;

    public SuccessPopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is async void, so callers cannot await the delay or the close.
    /// </summary>
    public static async void Show(string message, int autoCloseDelayMs)
    {
        var popupService = ServiceHelper.GetService<IPreBakedMopupService>();
        // Closes any success popup still open, so only the new one shows.
        popupService.PopAsync<SuccessPopup>();

        var newViewModel = new SuccessPopupViewModel(popupService, message);
        _current = newViewModel;
        popupService.PushAsync<SuccessPopupViewModel, SuccessPopup, bool>(newViewModel);

        await Task.Delay(autoCloseDelayMs);
        // Skips closing when a later Show call has replaced _current, leaving the newer popup to
        // its own timer.
        if (ReferenceEquals(_current, newViewModel))
        {
            popupService.PopAsync<SuccessPopup>();
        }
    }

    #region IGenericViewModel implementation

    public SuccessPopupViewModel GetViewModel()
    {
        return BindingContext as SuccessPopupViewModel;
    }

    public void SetViewModel(SuccessPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    #endregion
}
