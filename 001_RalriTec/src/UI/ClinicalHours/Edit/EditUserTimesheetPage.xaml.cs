/*
 * A MAUI page for editing one user timesheet, handing it to a base page typed with a view model
 * and a bool result.
 */
using Microsoft.Maui.Controls;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.ClinicalHours.Manager.Entity;

// ReSharper disable InconsistentNaming

namespace RalriTec.UI.ClinicalHours.Edit;

public partial class EditUserTimesheetPage : BasePageWithResult<EditUserTimesheetPageViewModel, UserTimesheetEntity, bool>
{
    public EditUserTimesheetPage(UserTimesheetEntity userTimesheet) : base(userTimesheet)
    {
        // Loads the controls declared in the page's XAML, so they do not exist until this call
        // runs.
        InitializeComponent();
    }
}
