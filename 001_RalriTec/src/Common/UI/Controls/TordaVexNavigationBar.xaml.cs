/*
 * Shows a title that binds one-way and opens the app shell's flyout menu when its image button is
 * clicked.
 */
using RalriTec.Common.Data.Extensions;
namespace RalriTec.Common.UI.Controls;

public partial class TordaVexNavigationBar : ContentView
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TordaVexNavigationBar), null, BindingMode.OneWay, null, null);

    public TordaVexNavigationBar()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    private void ImageButton_Clicked(object sender, EventArgs eventArgs)
    {
        // If Shell.Current is null or setting the flyout fails, the exception is logged here
        // instead of escaping the click handler.
        try
        {
            Shell.Current.FlyoutIsPresented = true;
        }
        catch (Exception e)
        {
            e.Log();
        }
    }
}
