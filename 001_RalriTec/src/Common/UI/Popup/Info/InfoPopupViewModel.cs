/*
 * Holds a fixed message and details for the info popup; its close command calls InfoPopup.Hide
 * instead of closing through the base class.
 */
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Info;

public class InfoPopupViewModel : PopupViewModel<bool>
{
    public InfoPopupViewModel(IPreBakedMopupService popupService, string message, string details) : base(popupService)
    {
        Message = message;
        Details = details;

        CloseCommand = new RelayCommand(InfoPopup.Hide);
    }

    public string Message { get; }

    public string Details { get; }

    public IRelayCommand CloseCommand { get; }
}
