/*
 * View model for a popup that shows a fixed message. Its close command calls SafeCloseModal for
 * SuccessPopup with the result true.
 */
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Success;

public class SuccessPopupViewModel : PopupViewModel<bool>
{
    public SuccessPopupViewModel(IPreBakedMopupService popupService, string message) : base(popupService)
    {
        Message = message;

        CloseCommand = new RelayCommand(() => SafeCloseModal<SuccessPopup>(true));
    }

    public string Message { get; }

    public IRelayCommand CloseCommand { get; }
}
