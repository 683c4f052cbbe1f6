/*
 * Holds the text the error popup shows and a close command that closes that popup with a false
 * result.
 */
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Error;

public class ErrorPopupViewModel : PopupViewModel<bool>
{
    /// <summary>
    /// Details defaults to null because ErrorPopup.Show passes only the message.
    /// </summary>
    public ErrorPopupViewModel(IPreBakedMopupService popupService, string message, string details = null) : base(popupService)
    {
        Message = message;
        Details = details;

        CloseCommand = new RelayCommand(() => SafeCloseModal<ErrorPopup>(false));
    }

    #region Properties

    public string Message { get; set; }

    public string Details { get; set; }

    public IRelayCommand CloseCommand { get; }

    #endregion Properties
}
