/*
 * Builds a colored header strip for one calendar day, showing the abbreviated weekday and the
 * date, or an empty strip when no date is given. The constructors set the background and padding
 * and then call Render. Render rebuilds the grid's rows and columns from the orientation flag and
 * adds the labels again. In landscape the weekday and an "MMM dd" date sit at opposite ends of one
 * row; in portrait the weekday and "dd" are stacked and centered.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace UI.Components.Controls.Calendar;

public class CalendarDayHeader : Grid
{
    public CalendarDayHeader(DateTime date, bool landscape)
    {
        Date = date;
        // Only the date part is compared, so a value with any time of day still counts as today
        // and gets the lighter shade.
        this.BackgroundColor = Date.Value.Date == DateTime.Today ? Color.FromHex("#016b8c") : Color.FromHex("#004081");
        Padding = new Thickness(5);
        Render(landscape);
    }

    /// <summary>
    /// Dateless header: Date stays null, so Render only sets up rows and columns and adds no
    /// labels, giving a blank filler strip in the same default color.
    /// </summary>
    public CalendarDayHeader(bool landscape)
    {
        this.BackgroundColor = Color.FromHex("#004081");
        Padding = new Thickness(5);
        Render(landscape);
    }

    public DateTime? Date { get; }


    /// <summary>
    /// The constructors call this method, so an override runs before any derived constructor body
    /// has set that class's own fields.
    /// </summary>
    public virtual void Render(bool landscape)
    {
        RowDefinitions = GetRowDefinitions(landscape);
        ColumnDefinitions = GetColumnDefinitions(landscape);
        // Clearing first lets Render run again without stacking a second set of labels on top of
        // the old ones.
        Children.Clear();

        if (Date.HasValue)
        {
            //Draw Weekday and date info
            if (landscape)
            {
                var dayType = new Label()
                {
                    Text = Date.Value.ToString("ddd"),
                    FontSize = 12,
                    TextColor = Color.FromHex("#D7D7D7"),
                    FontAttributes = FontAttributes.Bold
                };
                // Column 0 and column 2 are Auto-width, and the Star column between them pushes
                // the weekday and the date to opposite edges.
                SetColumn(dayType, 0);
                var dayDate = new Label()
                {
                    Text = Date.Value.ToString("MMM dd"),
                    FontSize = 12,
                    TextColor = Color.FromHex("#D7D7D7")
                };
                SetColumn(dayDate, 2);
                Children.Add(dayType);
                Children.Add(dayDate);
            }
            else
            {
                var dayType = new Label()
                {
                    Text = Date.Value.ToString("ddd"),
                    FontSize = 12,
                    TextColor = Color.FromHex("#D7D7D7"),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Portrait has a single star column, so the weekday goes in row 0 and the
                // day-of-month in row 1 beneath it.
                SetRow(dayType, 0);
                var dayDate = new Label()
                {
                    Text = Date.Value.ToString("dd"),
                    FontSize = 12,
                    TextColor = Color.FromHex("#D7D7D7"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                SetRow(dayDate, 1);
                Children.Add(dayType);
                Children.Add(dayDate);
            }
        }
    }

    /// <summary>
    /// The column count must match the columns that Render uses: three in landscape (0 and 2 used)
    /// and one in portrait.
    /// </summary>
    private static ColumnDefinitionCollection GetColumnDefinitions(bool landscape)
    {
        if (landscape)
        {
            return new ColumnDefinitionCollection()
            {
                //Weekday type
                new ColumnDefinition() { Width = GridLength.Auto },
                new ColumnDefinition() { Width = GridLength.Star },
                //Weekday date
                new ColumnDefinition() { Width = GridLength.Auto },
            };
        }
        else
        {
            return new ColumnDefinitionCollection()
            {
                // weekday and date
                new ColumnDefinition() { Width = GridLength.Star },
            };
        }

    }

    /// <summary>
    /// Landscape needs one Auto row for the side-by-side labels, and portrait needs two Auto rows
    /// for the stacked ones.
    /// </summary>
    private static RowDefinitionCollection GetRowDefinitions(bool landscape)
    {
        if (landscape)
        {
            return new RowDefinitionCollection()
            {
                 new RowDefinition() { Height = GridLength.Auto }
            };
        }
        else
        {
            return new RowDefinitionCollection()
            {
                new RowDefinition() { Height = GridLength.Auto },
                new RowDefinition() { Height = GridLength.Auto }
            };
        }
    }


}
