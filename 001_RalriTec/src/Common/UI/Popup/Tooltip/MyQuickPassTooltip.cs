/*
 * Tooltip view whose visibility follows the two-way bindable IsOpen. Setting IsOpen shows or hides
 * the view, and tapping the view sets IsOpen to false, which flows back to a bound source. It
 * starts with a fixed label and a RelativeView bindable property.
 */
namespace RalriTec.Common.UI.Popup.Tooltip;

public class MyQuickPassTooltip : ContentView
{
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(MyQuickPassTooltip), false, BindingMode.TwoWay,
        propertyChanged: (bindable, _, newValue) => ((MyQuickPassTooltip)bindable).IsVisible = (bool)newValue);

    public static readonly BindableProperty RelativeViewProperty = BindableProperty.Create(nameof(RelativeView), typeof(View), typeof(MyQuickPassTooltip));

    public MyQuickPassTooltip()
    {
        // IsOpen defaults to false, and the property-changed callback fires only when the value
        // changes. Visibility must therefore be set here to match the default; otherwise the view
        // would start visible.
        IsVisible = false;
        Content = new Label { Text = "MyQuickPass monitors your entry and exit from work locations." };

        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (_, _) => IsOpen = false;
        GestureRecognizers.Add(tapGestureRecognizer);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public View RelativeView
    {
        get => (View)GetValue(RelativeViewProperty);
        set => SetValue(RelativeViewProperty, value);
    }
}
