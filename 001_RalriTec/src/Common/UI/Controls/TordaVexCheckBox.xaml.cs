/*
 * Holds a checked flag that binds two-way by default, so each tap flips IsChecked and the new
 * value flows back to the bound source.
 */
namespace RalriTec.Common.UI.Controls;

public partial class TordaVexCheckBox : ContentView
{
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(TordaVexCheckBox), null, BindingMode.TwoWay);

    public TordaVexCheckBox()
    {
        InitializeComponent();
    }

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    private void Tapped(object sender, TappedEventArgs e)
    {
        IsChecked = !IsChecked;
    }
}
