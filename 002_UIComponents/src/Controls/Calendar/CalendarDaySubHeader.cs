/*
 * Shows a one-row, one-column strip under a calendar day, holding either a single-line info label
 * or a small down-arrow image. The constructor picks the variant: the bool-only constructor sets
 * IsIconColumn, so Render adds just the image, while the other two add a label showing Info.
 * Switch flips IsExpanded and animates whichever element exists. The arrow rotates to 180 or back
 * to 0, and the label's line limit goes to 12 or back to 1. In landscape, collapsing also hides
 * the whole strip once the animation ends.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace UI.Components.Controls.Calendar;

public class CalendarDaySubHeader : Grid
{
    private Label _infoLabel;
    private bool _isLandscape;
    private Image _infoImage;

    /// <summary>
    /// Parameterless form: this is a landscape label variant with empty Info and no Date, and it
    /// always uses the default background.
    /// </summary>
    public CalendarDaySubHeader()
    {
        this.BackgroundColor = Color.FromHex("#004081");
        Info = string.Empty;
        _isLandscape = true;
        Render(_isLandscape);
        Padding = new Thickness(5);
    }

    public CalendarDaySubHeader(string info, DateTime date, bool landscape)
    {
        Date = date;
        Info = info;
        _isLandscape = landscape;
        // Today's date gets the lighter shade, compared by date part only.
        this.BackgroundColor = Date.Value.Date == DateTime.Today ? Color.FromHex("#016b8c") : Color.FromHex("#004081");
        Render(landscape);
        Padding = new Thickness(5);
    }

    public CalendarDaySubHeader(bool landscape)
    {
        Info = string.Empty;
        // IsIconColumn is get-only and set only here, so this constructor alone produces the arrow
        // variant.
        IsIconColumn = true;
        _isLandscape = landscape;
        this.BackgroundColor = Color.FromHex("#004081");
        Render(landscape);
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        Padding = new Thickness(5);
    }

    public DateTime? Date { get; }

    public string Info { get; }

    public bool IsIconColumn { get; }

    /// <summary>
    /// Starts false and is changed only by Switch or a subclass, so the first Switch call expands.
    /// </summary>
    public bool IsExpanded { get; protected set; }

    public virtual void Render(bool landscape)
    {
        RowDefinitions = GetRowDefinitions();
        ColumnDefinitions = GetColumnDefinitions();

        Children.Clear();

        // The icon variant returns before the label is created, so _infoLabel stays null and
        // Switch only rotates the image.
        if (IsIconColumn)
        {
            _infoImage = new Image()
            {
                Source = "down_arrow.png",
                HeightRequest = 12,
                WidthRequest = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 5)
            };
            Children.Add(_infoImage);
            return;
        }

        // In the label variants _infoImage stays null, so the null-conditional image calls in
        // Switch do nothing.
        _infoLabel = new Label()
        {
            Text = Info,
            MaxLines = 1,
            FontSize = 12,
            TextColor = Color.FromHex("#D7D7D7"),
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        Children.Add(_infoLabel);
    }

    public void Switch()
    {
        IsExpanded = !IsExpanded;

        if (IsExpanded)
        {
            _infoImage?.RotateTo(180, 150, Easing.CubicInOut);
            if (_infoLabel != null)
            {
                // Showing the strip before expanding undoes the hide that a landscape collapse
                // applied.
                IsVisible = true;
                _infoLabel?.MaxLinesTo(12, 150, Easing.CubicInOut);
            }
        }
        else
        {
            _infoImage?.RotateTo(0, 150, Easing.CubicInOut);
            if (_infoLabel != null)
            {
                if (_isLandscape)
                {
                    // In landscape the strip is hidden only in the completion callback, so the
                    // shrink back to one line plays out before it disappears. In portrait it stays
                    // visible at one line.
                    _infoLabel?.MaxLinesTo(1, 150, Easing.CubicInOut, () =>
                    {
                        IsVisible = false;
                    });
                }
                else
                {
                    _infoLabel?.MaxLinesTo(1, 150, Easing.CubicInOut);
                }
            }
        }
    }

    private static ColumnDefinitionCollection GetColumnDefinitions()
    {
        return new ColumnDefinitionCollection()
        {
            new ColumnDefinition() { Width = GridLength.Star }
        };
    }

    private static RowDefinitionCollection GetRowDefinitions()
    {
        return new RowDefinitionCollection()
        {
            new RowDefinition() { Height = GridLength.Auto }
        };
    }
}
