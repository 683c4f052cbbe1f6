/*
 * Builds the timesheet edit form entirely in code, with every control wired to its data through
 * string binding paths and no event handlers. Each control is created, bound, then placed in one
 * vertical stack in creation order. The paths resolve against whatever BindingContext the returned
 * view receives, so renaming a property there silently breaks the matching binding here.
 */
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.ClinicalHours.Manager.Entity;
using Microsoft.Maui.Controls;

namespace RalriTec.UI.ClinicalHours.Edit;

public partial class EditUserTimesheetPage : BasePageWithResult<EditUserTimesheetPageViewModel, UserTimesheetEntity, bool>
{
    /// <summary>
    /// Returns a fresh control tree on each call, so repeated calls produce separate controls with
    /// their own bindings.
    /// </summary>
    private View CreateEditForm()
    {
        // The header and footer buttons bind the same command, so both close paths behave
        // identically.
        var headerCloseButton = new Button();
        headerCloseButton.SetBinding(Button.CommandProperty, "CloseCommand");

        var myQuickPassCheckBox = new CheckBox();
        // The two-way binding writes the checkbox state back into the nested UserTimesheet object
        // rather than a flat property.
        myQuickPassCheckBox.SetBinding(CheckBox.IsCheckedProperty, "UserTimesheet.IsMyQuickPass", BindingMode.TwoWay);

        var locationEntry = new Entry();
        locationEntry.SetBinding(Entry.TextProperty, "UserTimesheet.Location.LocationName", BindingMode.TwoWay);

        var myQuickPassTooltipButton = new Button();
        myQuickPassTooltipButton.SetBinding(Button.CommandProperty, "ShowMyQuickPassTooltipCommand");

        var myQuickPassTooltip = new Label();
        // IsVisibleProperty is the inherited static VisualElement property, but it is applied to
        // this label because SetBinding is called on the label.
        myQuickPassTooltip.SetBinding(IsVisibleProperty, "ShowMyQuickPassTooltip", BindingMode.TwoWay);

        var startDatePicker = new DatePicker();
        startDatePicker.SetBinding(DatePicker.DateProperty, "StartDateTime", BindingMode.TwoWay);

        var durationPicker = new TimePicker();
        durationPicker.SetBinding(TimePicker.TimeProperty, "Duration", BindingMode.TwoWay);

        var originalDurationLabel = new Label();
        // The label shows the stored original duration and appears only while IsDurationChanged is
        // true, letting the user compare old and new values.
        originalDurationLabel.SetBinding(Label.TextProperty, "OriginalUserTimesheet.Date.Duration");
        originalDurationLabel.SetBinding(IsVisibleProperty, "IsDurationChanged");

        var startTimePicker = new TimePicker();
        startTimePicker.SetBinding(TimePicker.TimeProperty, "StartTimeOfDay", BindingMode.TwoWay);

        var endTimePicker = new TimePicker();
        endTimePicker.SetBinding(TimePicker.TimeProperty, "EndTimeOfDay", BindingMode.TwoWay);
        // The end picker's enabled state follows EndTimeIsValid, so it is greyed out whenever that
        // property is false.
        endTimePicker.SetBinding(IsEnabledProperty, "EndTimeIsValid", BindingMode.TwoWay);

        var originalStartTimeLabel = new Label();
        // The original start and end labels follow the same pattern as the duration label, each
        // shown only when its own change flag is set.
        originalStartTimeLabel.SetBinding(Label.TextProperty, "OriginalUserTimesheet.Date.StartHour");
        originalStartTimeLabel.SetBinding(IsVisibleProperty, "IsStartTimeChanged");

        var originalEndTimeLabel = new Label();
        originalEndTimeLabel.SetBinding(Label.TextProperty, "OriginalUserTimesheet.Date.EndHour");
        originalEndTimeLabel.SetBinding(IsVisibleProperty, "IsEndTimeChanged");

        var endsNextDayCheckBox = new CheckBox();
        endsNextDayCheckBox.SetBinding(CheckBox.IsCheckedProperty, "EndsNextDay", BindingMode.TwoWay);

        var endsNextDayTooltipButton = new Button();
        endsNextDayTooltipButton.SetBinding(Button.CommandProperty, "ShowEndsNextDayTooltipCommand");

        var endsNextDayTooltip = new Label();
        endsNextDayTooltip.SetBinding(IsVisibleProperty, "ShowEndsNextDayTooltip", BindingMode.TwoWay);

        var changeActivityButton = new Button();
        changeActivityButton.SetBinding(Button.CommandProperty, "ChangeActivityCommand");

        var changeRotationButton = new Button();
        changeRotationButton.SetBinding(Button.CommandProperty, "ChangeRotationCommand");

        var footerCloseButton = new Button();
        footerCloseButton.SetBinding(Button.CommandProperty, "CloseCommand");

        // The Children order is the on-screen order, so reordering this list moves controls
        // without affecting their bindings.
        return new VerticalStackLayout
        {
            Children =
            {
                headerCloseButton,
                myQuickPassCheckBox,
                locationEntry,
                myQuickPassTooltipButton,
                myQuickPassTooltip,
                startDatePicker,
                durationPicker,
                originalDurationLabel,
                startTimePicker,
                endTimePicker,
                originalStartTimeLabel,
                originalEndTimeLabel,
                endsNextDayCheckBox,
                endsNextDayTooltipButton,
                endsNextDayTooltip,
                changeActivityButton,
                changeRotationButton,
                footerCloseButton
            }
        };
    }
}
