/*
 * Holds the undo popup's message and an undo command. The command sets IsUndone before closing the
 * popup and calling undo, so UndoPopup.Show, when its delay ends, skips the pending action.
 */
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Undo;

public class UndoPopupViewModel : PopupViewModel<bool>
{
    public UndoPopupViewModel(IPreBakedMopupService popupService, string message, Action undo) : base(popupService)
    {
        Message = message;

        UndoCommand = new RelayCommand(() =>
        {
            IsUndone = true;
            SafeCloseModal<UndoPopup>(true);
            undo();
        });
    }

    public string Message { get; }

    public IRelayCommand UndoCommand { get; }

    public bool IsUndone { get; private set; }
}
