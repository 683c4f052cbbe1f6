using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Undo;

public class UndoPopupViewModel : PopupViewModel<bool>
{
    private int _completed;

    public UndoPopupViewModel(IPreBakedMopupService popupService, string message, Action undo) : base(popupService)
    {
        Message = message;

        UndoCommand = new RelayCommand(() =>
        {
            if (!TryComplete()) return;

            SafeCloseModal<UndoPopup>(true);
            undo();
        });
    }

    public string Message { get; }

    public IRelayCommand UndoCommand { get; }

    public bool TryComplete() => Interlocked.Exchange(ref _completed, 1) == 0;
}
