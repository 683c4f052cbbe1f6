/*
 * Code-behind for a view whose layout is compiled from XAML markup.
 */
namespace RalriTec.UI.Geofencing.Common.Cells;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GeofenceRegionCell : ContentView
{
    public GeofenceRegionCell()
    {
        // Builds the markup's controls; named children stay null until this runs.
        InitializeComponent();
    }
}
