/*
 * Shows a popup for an action that can be undone, and runs that action after a delay unless the
 * user taps undo first.
 */
using RalriTec.Common.Data.Helpers;
using Mopups.PreBaked.Interfaces;

namespace RalriTec.Common.UI.Popup.Undo;

public partial class UndoPopup : BasePopupPage, IGenericViewModel<UndoPopupViewModel>
{
    private static UndoPopupViewModel _current;

    public UndoPopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Async void, so callers cannot await it. It pops any showing UndoPopup, pushes a new one,
    /// waits delayMs, then runs execute unless the popup was undone. Because of _current, an older
    /// call pops only its own popup. For example, with calls A then B one second apart and 3000 ms
    /// each, B pops A's popup; at 3 s A still runs execute but leaves B's popup open.
    /// </summary>
    public static async void Show(string message, Action undo, Func<Task> execute, int delayMs)
    {
        var popupService = ServiceHelper.GetService<IPreBakedMopupService>();
        popupService.PopAsync<UndoPopup>();

        var newViewModel = new UndoPopupViewModel(popupService, message, undo);
        _current = newViewModel;
        popupService.PushAsync<UndoPopupViewModel, UndoPopup, bool>(newViewModel);

        await Task.Delay(delayMs);
        if (newViewModel.IsUndone) return;

        if (ReferenceEquals(_current, newViewModel))
        {
            popupService.PopAsync<UndoPopup>();
        }

        await execute();
    }

    #region IGenericViewModel implementation

    public UndoPopupViewModel GetViewModel()
    {
        return BindingContext as UndoPopupViewModel;
    }

    public void SetViewModel(UndoPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    #endregion
}
