/*
 * Forwards page lifecycle events to the view model, starting InitializeAsync only once while
 * OnViewAppearing runs on every appearance.
 */
using RalriTec.Common.Data.Helpers;

namespace RalriTec.Common.UI.Abstract;

public abstract partial class BasePage<TViewModel> : ContentPage where TViewModel : BaseViewModel
{
    private Task? _initialization;

    protected override void OnAppearing()
    {
        // The task is stored and not awaited, so later appearances skip initialization.
        _initialization ??= ViewModel?.InitializeAsync();
        ViewModel?.OnViewAppearing();
    }

    protected override void OnDisappearing()
    {
        ViewModel?.OnViewDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        return ViewModel?.OnBackButton() ?? false;
    }
}
