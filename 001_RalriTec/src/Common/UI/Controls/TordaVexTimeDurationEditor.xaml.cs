/*
 * Steps a bindable duration up or down in fixed 15-minute steps and shows it in DurationLabel. The
 * plus and minus handlers only assign Duration. The label is refreshed by DurationPropertyChanged,
 * so a value pushed in through the two-way binding updates the text in the same way. A value off
 * the 15-minute grid is first passed to RoundUp or RoundDown rather than moved a full step. Minus
 * does nothing on a whole-step value below one interval.
 */
using RalriTec.Common.Data.Extensions;

namespace RalriTec.Common.UI.Controls;

public partial class TordaVexTimeDurationEditor : Border
{
    /// <summary>
    /// Step size in minutes, used by both handlers for the grid test and the step.
    /// </summary>
    private const int IntervalMinutes = 15;

    public static readonly BindableProperty DurationProperty = BindableProperty.Create(
        nameof(Duration),
        typeof(TimeSpan),
        typeof(TordaVexTimeDurationEditor),
        propertyChanged: DurationPropertyChanged,
        defaultBindingMode: BindingMode.TwoWay
    );

    public TordaVexTimeDurationEditor()
    {
        InitializeComponent();
    }

    public TimeSpan Duration
    {
        get => (TimeSpan)GetValue(DurationProperty);
        set => SetValue(DurationProperty, value);
    }

    private static void DurationPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue
    )
    {
        if (
            newValue is TimeSpan duration
            && bindable is TordaVexTimeDurationEditor timeDurationPicker
        )
        {
            // Uses total hours rather than the hour component, so days fold into the hour count.
            // For example, 1 day 2:30 is shown as "26:30", and the minutes always use two digits.
            timeDurationPicker.DurationLabel.Text =
                $"{(int)duration.TotalHours}:{duration:mm}";
        }
    }

    private void PlusClicked(object sender, EventArgs e)
    {
        // TotalMinutes is a double, so seconds also make this nonzero. For example, 37 minutes
        // gives 37 % 15 = 7.
        if (Duration.TotalMinutes % IntervalMinutes != 0)
        {
            Duration = Duration.RoundUp(IntervalMinutes);
        }
        else
        {
            Duration += TimeSpan.FromMinutes(IntervalMinutes);
        }
    }

    private void MinusClicked(object sender, EventArgs e)
    {
        if (Duration.TotalMinutes % IntervalMinutes != 0)
        {
            Duration = Duration.RoundDown(IntervalMinutes);
        }
        else if (Duration < TimeSpan.FromMinutes(IntervalMinutes))
        {
            return;
        }
        else
        {
            Duration -= TimeSpan.FromMinutes(IntervalMinutes);
        }
    }
}
