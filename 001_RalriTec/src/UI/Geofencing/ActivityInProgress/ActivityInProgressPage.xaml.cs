/*
 * Page that takes EditRecordNavigationArgs and returns a bool result.
 */
using System;
using RalriTec.Common.UI.Abstract;
using RalriTec.UI.Geofencing.EditRecord;

namespace RalriTec.UI.Geofencing.ActivityInProgress;

public partial class ActivityInProgressPage : BasePageWithResult<ActivityInProgressPageViewModel, EditRecordNavigationArgs, bool>
{
    public ActivityInProgressPage(EditRecordNavigationArgs navigationArgs) : base(navigationArgs)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Once the collection view has loaded, this shows the record's current activity as its
    /// selected item.
    /// </summary>
    void CollectionViewOnLoaded(object sender, EventArgs e)
    {
        CollectionView.SelectedItem = ViewModel.Record.SelectedActivity;
    }
}
