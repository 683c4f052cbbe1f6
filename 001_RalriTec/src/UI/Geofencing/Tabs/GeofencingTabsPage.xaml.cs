/*
 * A page bound to its view model that shows its modal bar only when opened as a modal, and sets
 * its title on appearing and clears it when navigating away.
 */
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.Geofencing.Tabs;

public partial class GeofencingTabsPage : BasePage<GeofencingTabsPageViewModel>
{
    public GeofencingTabsPage(GeofencingTabsPageViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
	}

    public GeofencingTabsPage(GeofencingTabsPageViewModel viewModel,
        bool isModal) : this(viewModel)
    {
        // The chained constructor has already run InitializeComponent, so modalBar exists here.
        modalBar.IsVisible = isModal;
    }

    protected override void OnNavigatingFrom(NavigatingFromEventArgs args)
    {
        Title = String.Empty;

        base.OnNavigatingFrom(args);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        Title = "MyQuickPass Logs";
    }
}
