/*
 * Draws the hour labels beside a calendar's day columns as a grid of rows. Landscape uses twelve
 * two-hour rows that share the height equally. Portrait uses twenty-four one-hour rows of fixed
 * CellHeight. A CellHeight change rebuilds the rows only in portrait, since landscape rows ignore
 * it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Globalization;

namespace UI.Components.Controls.Calendar;

public class CalendarHoursView : Grid
{
    public static readonly BindableProperty CellHeightProperty = BindableProperty.Create(
        nameof(CellHeight),
        typeof(double),
        typeof(CalendarHoursView),
        0d,
        propertyChanged: (bindable, _, _) =>
        {
            if (bindable is CalendarHoursView hours && !hours.IsLandscape)
            {
                hours.Render(false);
            }
        });

    /// <summary>
    /// CellHeight is still 0 here, so portrait rows have no height until it is set.
    /// </summary>
    public CalendarHoursView(bool landscape)
    {
        RowSpacing = 1;
        BackgroundColor = Color.FromHex("#004081");
        Render(landscape);
    }

    public bool IsLandscape { get; private set; }

    //Height of a day cell: one hour in portrait
    public double CellHeight
    {
        get => (double)GetValue(CellHeightProperty);
        set => SetValue(CellHeightProperty, value);
    }

    public virtual void Render(bool landscape)
    {
        IsLandscape = landscape;
        Children.Clear();

        //Same rows as CalendarDayView: 12 rows of 2 hours in landscape, 24 rows of 1 hour in portrait
        var hoursInRow = landscape ? 2 : 1;
        var rowDefinitions = new RowDefinitionCollection();

        for (var hour = 0; hour < 24; hour += hoursInRow)
        {
            rowDefinitions.Add(new RowDefinition { Height = landscape ? GridLength.Star : CellHeight });

            var hourLabel = new Label
            {
                Text = DateTime.Today.AddHours(hour).ToString("h tt", CultureInfo.InvariantCulture).ToLowerInvariant(),
                FontSize = 12,
                TextColor = Color.FromHex("#D7D7D7"),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 2)
            };
            // In landscape, hour 22 divided by 2 lands in row 11.
            SetRow(hourLabel, hour / hoursInRow);
            Children.Add(hourLabel);
        }

        RowDefinitions = rowDefinitions;
    }
}
