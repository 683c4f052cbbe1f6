/*
 * Carries a geofence record and its region into the activity-type selection page. That page is a
 * result page whose outcome is an int.
 */
using RalriTec.Common.UI.Abstract;
using RalriTec.Common.UI.Extensions;
using RalriTec.Data.Geofence.Manager.Entity;

namespace RalriTec.UI.SelectActivityType;

public class SelectActivityTypeNavigationArgs
{
    public SelectActivityTypeNavigationArgs(
        GeofenceRecordEntity geofenceRecord,
        GeofenceRegionEntity geofenceRegion)
    {
        GeofenceRecord = geofenceRecord;
        GeofenceRegion = geofenceRegion;
    }

    public GeofenceRecordEntity GeofenceRecord { get; private set; }
    public GeofenceRegionEntity GeofenceRegion { get; private set; }
}

public partial class SelectActivityTypePage : BasePageWithResult<
    SelectActivityTypePageViewModel,
    SelectActivityTypeNavigationArgs,
    int>
{
    /// <summary>
    /// The arguments go unchanged to the base constructor, and InitializeComponent then builds the
    /// XAML-defined UI.
    /// </summary>
    public SelectActivityTypePage(
        SelectActivityTypeNavigationArgs navigationArgs) : base(
        navigationArgs)
    {
        InitializeComponent();
    }
}
