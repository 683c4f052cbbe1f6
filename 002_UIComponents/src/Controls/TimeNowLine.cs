/*
 * Draws the current-time marker: a 2-unit line in column 1 with an 8-unit dot at its start. Column
 * 0 is a fixed left offset. SetPosition places the marker inside a parent AbsoluteLayout, centred
 * on a given y and stretched to full width.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace UI.Components.Controls;

public class TimeNowLine : Grid
{
    public TimeNowLine(double left = 60)
    {
        // Touches pass through to the cells underneath.
        InputTransparent = true;
        ColumnSpacing = 0;

        RowDefinitions = new()
        {
            new()
            {
                Height = GridLength.Auto
            }
        };

        ColumnDefinitions = new()
        {
            new()
            {
                Width = left
            },
            new()
            {
                Width = GridLength.Star
            }
        };

        Date = DateTime.Now;

        var line = new BoxView
        {
            BackgroundColor = Color.FromHex("#00A8A4"),
            HeightRequest = 2,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill
        };
        SetColumn(line, 1);
        Children.Add(line);

        var point = new Ellipse
        {
            WidthRequest = 8,
            HeightRequest = 8,
            Fill = Color.FromHex("#00A8A4"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(-1, 0, 0, 0)
        };
        SetColumn(point, 1);
        Children.Add(point);
    }

    public DateTime Date { get; private set; }

    public void SetPosition(double y)
    {
        // The height is truncated to an int, so the halving is integer division. For example,
        // Height 9.6 becomes 9, and y = 300 gives a top of 296.
        var height = (int)Height;
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.WidthProportional);
        // The width of 1 is proportional, meaning full width, while x and y stay absolute. The
        // bounds are applied on the main thread.
        MainThread.BeginInvokeOnMainThread(() => AbsoluteLayout.SetLayoutBounds(this, new Microsoft.Maui.Graphics.Rect(0, y - (height / 2), 1, 1)));
    }

    /// <summary>
    /// Date is set once in the constructor and changes only through this method.
    /// </summary>
    public void UpdateDate(DateTime date)
    {
        Date = date;
    }
}
