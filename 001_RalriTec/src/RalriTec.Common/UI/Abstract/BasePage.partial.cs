using RalriTec.Common.Data.Helpers;

namespace RalriTec.Common.UI.Abstract;

public abstract partial class BasePage<TViewModel> : ContentPage where TViewModel : BaseViewModel
{
    protected override void OnAppearing()
    {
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
