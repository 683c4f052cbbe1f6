/*
 * Edits a time of day held as a TimeSpan from 0:00 to 23:45 in 15-minute steps, and shows it in
 * 12-hour form with AM and PM buttons. Every change goes through the Time property. Its callback,
 * TimePropertyChanged, reapplies the AM/PM visual states and redraws TimeLabel, so the handlers
 * only assign Time. Plus and minus wrap around midnight. The AM and PM buttons move the value by
 * 12 hours while keeping the clock face the same. IsValid is a two-way bindable flag that defaults
 * to true.
 */
using RalriTec.Common.Data.Extensions;

namespace RalriTec.Common.UI.Controls;

public partial class TordaVexTimePicker : VerticalStackLayout
{
    private const int IntervalMinutes = 15;

    private readonly TimeSpan _twentyFourHours = TimeSpan.FromHours(24);
    private readonly TimeSpan _twelveHours = TimeSpan.FromHours(12);

    public static readonly BindableProperty TimeProperty = BindableProperty.Create(
        nameof(Time),
        typeof(TimeSpan),
        typeof(TordaVexTimePicker),
        propertyChanged: TimePropertyChanged,
        defaultBindingMode: BindingMode.TwoWay
    );

    public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
        nameof(IsValid),
        typeof(bool),
        typeof(TordaVexTimePicker),
        true,
        BindingMode.TwoWay
    );

    public TordaVexTimePicker()
    {
        InitializeComponent();
    }

    public TimeSpan Time
    {
        get => (TimeSpan)GetValue(TimeProperty);
        set => SetValue(TimeProperty, value);
    }

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    private static void TimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (newValue is TimeSpan time && bindable is TordaVexTimePicker timePicker)
        {
            timePicker.UpdateAmPmButtonsState();
            // The button states are set before the label, and both use the new value. For example,
            // 13:45 becomes 1:45 and shows as "1:45".
            timePicker.TimeLabel.Text = timePicker.GetDisplayTimeSpan(time).ToString(@"h\:mm");
        }
    }

    private void UpdateAmPmButtonsState()
    {
        // Any value from 12:00 upward counts as PM, so noon selects the PM button.
        if (Time >= _twelveHours)
        {
            VisualStateManager.GoToState(pmButton, "Selected");
            VisualStateManager.GoToState(amButton, "Normal");
        }
        else
        {
            VisualStateManager.GoToState(amButton, "Selected");
            VisualStateManager.GoToState(pmButton, "Normal");
        }
    }

    private TimeSpan GetDisplayTimeSpan(TimeSpan timeSpan)
    {
        // First the value is folded into the 0 to 12 hour range. Then an hour component of 0 is
        // shown as 12. For example, 12:10 becomes 0:10 and then 12:10, and 00:05 becomes 12:05.
        var displayTimeSpan = timeSpan >= _twelveHours ? timeSpan - _twelveHours : timeSpan;
        return displayTimeSpan.Hours == 0 ? displayTimeSpan + _twelveHours : displayTimeSpan;
    }

    private void PlusClicked(object sender, EventArgs e)
    {
        if (Time.TotalMinutes % IntervalMinutes != 0)
        {
            Time = Time.RoundUp(IntervalMinutes);
        }
        else if (Time >= _twentyFourHours.Subtract(TimeSpan.FromMinutes(IntervalMinutes)))
        {
            // A whole-step value of 23:45 or later wraps to midnight instead of reaching 24:00.
            Time = TimeSpan.Zero;
        }
        else
        {
            Time += TimeSpan.FromMinutes(IntervalMinutes);
        }
    }

    private void MinusClicked(object sender, EventArgs e)
    {
        if (Time.TotalMinutes % IntervalMinutes != 0)
        {
            Time = Time.RoundDown(IntervalMinutes);
        }
        else if (Time < TimeSpan.FromMinutes(IntervalMinutes))
        {
            // On the grid, only 0:00 is below one step, so minus from midnight wraps to 23:45.
            Time = _twentyFourHours.Subtract(TimeSpan.FromMinutes(IntervalMinutes));
        }
        else
        {
            Time -= TimeSpan.FromMinutes(IntervalMinutes);
        }
    }

    private void AmClicked(object sender, EventArgs e)
    {
        if (Time >= _twelveHours)
        {
            // Moves a PM value to the same clock time in AM. For example, 14:30 becomes 2:30, and
            // the property callback then updates the buttons.
            Time -= _twelveHours;
        }
        else
        {
            // Time does not change here, so no property callback fires. The button states are
            // reapplied directly so the AM button shows as selected again.
            UpdateAmPmButtonsState();
        }
    }

    private void PmClicked(object sender, EventArgs e)
    {
        if (Time < _twelveHours)
        {
            // Moves an AM value to the same clock time in PM. For example, 9:15 becomes 21:15.
            Time += _twelveHours;
        }
        else
        {
            UpdateAmPmButtonsState();
        }
    }
}
