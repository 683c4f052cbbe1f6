/*
 * Shows one info popup at a time and closes it after a delay, unless a newer one has replaced it
 * in the meantime.
 */
using RalriTec.Common.Data.Helpers;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Info;

public partial class InfoPopup : BasePopupPage, IGenericViewModel<InfoPopupViewModel>
{
    /// <summary>
    /// Set by the latest Show call; earlier calls compare against it before closing.
    /// </summary>
    private static InfoPopupViewModel _current;

    public InfoPopup()
    {
        InitializeComponent();
    }

    public static async void Show(string message, string details, int autoCloseDelayMs)
    {
        var popupService = ServiceHelper.GetService<IPreBakedMopupService>();
        popupService.PopAsync<InfoPopup>();

        var newViewModel = new InfoPopupViewModel(popupService, message, details);
        _current = newViewModel;
        popupService.PushAsync<InfoPopupViewModel, InfoPopup, bool>(newViewModel);

        await Task.Delay(autoCloseDelayMs);
        // If Show ran again during the delay, the newer popup stays open: if A is shown at 0 ms
        // and B at 1000 ms, both with 3000 ms, A's check fails and B closes at 4000 ms.
        if (ReferenceEquals(_current, newViewModel))
        {
            Hide();
        }
    }

    public static void Hide()
    {
        ServiceHelper.GetService<IPreBakedMopupService>().PopAsync<InfoPopup>();
    }

    #region IGenericViewModel implementation

    public InfoPopupViewModel GetViewModel()
    {
        return BindingContext as InfoPopupViewModel;
    }

    public void SetViewModel(InfoPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    #endregion
}
