/*
 * Page that receives its view model from the caller; the constructor only loads the XAML layout.
 */
using RalriTec.Common.UI.Abstract;

namespace RalriTec.UI.Geofencing.LocationRecords;

public partial class GeofencingLocationRecords : BasePage<GeofencingLocationRecordsViewModel>
{
    public GeofencingLocationRecords(GeofencingLocationRecordsViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }
}
