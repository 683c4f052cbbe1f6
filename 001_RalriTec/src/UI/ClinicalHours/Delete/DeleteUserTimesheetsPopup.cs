/*
 * Popup page and view model for bulk-deleting timesheets. The page takes its view model as binding
 * context. The view model turns four caller-supplied delegates into bindable commands for delete,
 * select all, deselect and close.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using RalriTec.Common.UI.Popup;
using Mopups.PreBaked.AbstractClasses;
using Mopups.PreBaked.Interfaces;
using CommunityToolkit.Mvvm.Input;

namespace RalriTec.UI.ClinicalHours.Delete;
public partial class DeleteUserTimesheetsPopup : BasePopupPage, IGenericViewModel<DeleteUserTimesheetsPopupViewModel>
{
    public DeleteUserTimesheetsPopup()
    {
        InitializeComponent();

        // Keeps the popup content inside the iOS safe area.
        On<iOS>().SetUseSafeArea(true);
    }

    public void SetViewModel(DeleteUserTimesheetsPopupViewModel viewModel)
    {
        BindingContext = viewModel;
    }

    public DeleteUserTimesheetsPopupViewModel GetViewModel()
    {
        // Returns null when the binding context is not this view model.
        return BindingContext as DeleteUserTimesheetsPopupViewModel;
    }
}

public partial class DeleteUserTimesheetsPopupViewModel : PopupViewModel<bool>
{
    public DeleteUserTimesheetsPopupViewModel(
        IPreBakedMopupService popupService,
        Func<Task> deleteFuncTask,
        Action selectAllAction,
        Action deselectAction,
        Action closeCallback //Hack for de-select. Only accept Command when coming from a regular property
    ) : base(popupService)
    {
        // DeleteCommand only runs deleteFuncTask and closes nothing itself.
        DeleteCommand = new AsyncRelayCommand(deleteFuncTask);
        // Close first dismisses this popup with result false and then runs the caller's callback.
        CloseCommand = new RelayCommand(() => { SafeCloseModal<DeleteUserTimesheetsPopup>(false); closeCallback.Invoke(); });
        SelectAllCommand = new RelayCommand(selectAllAction);
        DeselectCommand = new RelayCommand(deselectAction);
    }

    public IAsyncRelayCommand DeleteCommand { get; }
    public IRelayCommand CloseCommand { get; }
    public IRelayCommand SelectAllCommand { get; }
    public IRelayCommand DeselectCommand { get; }
}
