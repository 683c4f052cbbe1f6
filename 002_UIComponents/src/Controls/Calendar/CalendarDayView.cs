/*
 * Draws one calendar day as a stack of time-slot rows, with event views and a current-time marker
 * placed over them by minute of day. The first child is a background Grid that fills the layout.
 * Render rebuilds its rows (12 star rows in landscape, 24 fixed rows in portrait), fills each row
 * with a BoxView, and then places the events and the time line again. Rendering is driven by
 * OnSizeAllocated, so SetEvents and SetTimeLine only store data, which appears on the next
 * allocation or Render call. In portrait the view sizes its own height so that every row is as
 * tall as the view is wide.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Components.Models;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace UI.Components.Controls.Calendar;

public class CalendarDayView : AbsoluteLayout
{
    private double _customWidth;

    public CalendarDayView(bool landscape, DateTime date)
    {
        Date = date;
        //Rendering backgound content using CollectionView doesn't work well when two days loaded by Carousel
        BackgroundContent = new Grid()
        {
            RowSpacing = 1,
            BackgroundColor = Color.FromHex("#004D9B"),
            VerticalOptions = LayoutOptions.Start
        };
        // Proportional bounds of 0,0,1,1 with the All flag stretch the background grid over the
        // whole layout.
        SetLayoutBounds(BackgroundContent, new Rect(0, 0, 1, 1));
        SetLayoutFlags(BackgroundContent, AbsoluteLayoutFlags.All);
        Children.Add(BackgroundContent);

        // The list is created once and the property is get-only, so SetEvents can only add to it
        // and never replaces it.
        Events = new List<BaseDragNDropModel>();
        IsLandscape = landscape;
    }

    public Grid BackgroundContent { get; }

    public DateTime Date { get; }

    /// <summary>
    /// Raises PropertyChanged so bindings can follow the last allocated width. The setter is
    /// private and is called only from OnSizeAllocated.
    /// </summary>
    public double CustomWidth
    {
        get => _customWidth;
        private set
        {
            _customWidth = value;
            OnPropertyChanged(nameof(CustomWidth));
        }
    }

    public bool IsLandscape { get; set; }

    public List<BaseDragNDropModel> Events { get; }

    public TimeNowLine? TimeLine { get; private set; }

    public virtual void Render(bool landscape)
    {
        IsLandscape = landscape;
        BackgroundContent.Children.Clear();
        if (landscape)
        {
            BackgroundContent.RowDefinitions = GetHorizontalRowDefinition();
        }
        else
        {
            // Portrait rows are given a fixed height equal to the current Width, which makes each
            // hour slot square.
            BackgroundContent.RowDefinitions = GetVerticalRowDefinition(Width);
        }
        for (var row = 0; row < BackgroundContent.RowDefinitions.Count; row++)
        {
            var boxView = new BoxView()
            {
                BackgroundColor = Date.Date == DateTime.Today ? Color.FromHex("#033967") : Color.FromHex("#003366")
            };
            //Set height manually because BoxView default heigth doesn't refresh when BackroundContainer RowSpace is changed
            if (IsLandscape)
            {
                // Example: a Height of 601 with 12 rows gives (601 - 12 - 1) / 12 = 49 per box.
                boxView.HeightRequest = (this.Height - BackgroundContent.RowDefinitions.Count - 1) / BackgroundContent.RowDefinitions.Count;
            }

            Grid.SetRow(boxView, row);

            BackgroundContent.Children.Add(boxView);
        }

        // Events and the time line are added after the background grid, so they come later in
        // child order and sit above it.
        RenderEvents();

        RenderTimeLine();
    }

    public virtual void SetEvents(List<BaseDragNDropModel> events)
    {
        // Appends without clearing, so calling it again with the same models adds a second copy of
        // each.
        Events.AddRange(events);
    }

    public void SetTimeLine(TimeNowLine timeLine)
    {
        // Only stores the marker; it is placed and added to the layout the next time
        // RenderTimeLine runs.
        TimeLine = timeLine;
    }

    public virtual void RenderEvents()
    {
        //Remove all events
        Children.Where(x => x is EventView).ToList().ForEach(x => Children.Remove(x));

        foreach (var eventModel in Events)
        {
            // Each event view is rebuilt from its model and given the layout's current width.
            var eventView = new EventView(eventModel, false, IsLandscape)
            {
                WidthRequest = this.Width
            };

            // Example: in landscape with Height 720 and 12 rows, one minute is 720/12/120 = 0.5,
            // so an event starting at 09:30 (570 minutes) is placed at y = 285.
            var absoluteY = GetOneMinuteBasedOnHeight() * (eventModel.StartDate.Hour * 60 + eventModel.StartDate.Minute);
            var layoutBounds = new Rect(0, absoluteY, 1, eventView.Height);
            // Only the width is proportional (1 = full width); the X of 0, the Y offset and the
            // height from the event view's Height are absolute.
            SetLayoutFlags(eventView, AbsoluteLayoutFlags.WidthProportional);
            SetLayoutBounds(eventView, layoutBounds);
            Children.Add(eventView);
        }
    }

    public virtual void RenderTimeLine()
    {
        //Remove current TimeLine
        Children.Where(x => x is TimeNowLine).ToList().ForEach(x => Children.Remove(x));

        if (TimeLine != null)
        {
            var date = TimeLine.Date;

            //Subtract the height of the view to align the center of the TimeLine with the center of the given minute
            var absoluteY = GetOneMinuteBasedOnHeight() * (date.Hour * 60 + date.Minute) - 4;
            SetLayoutFlags(TimeLine, AbsoluteLayoutFlags.WidthProportional);
            // X is half the marker's WidthRequest and Y is absolute, while the width of 1 is
            // proportional and spans the full layout.
            SetLayoutBounds(TimeLine, new Rect(TimeLine.WidthRequest / 2, absoluteY, 1, 1));

            Children.Add(TimeLine);
        }
    }

    /// <summary>
    /// Empties the background grid's own children and then this layout's children, which include
    /// the grid itself.
    /// </summary>
    public void ClearChild()
    {
        BackgroundContent.Clear();
        base.Clear();
    }

    /// <summary>
    /// Divides the current Height by the row count and by the minutes per row to get one minute's
    /// height in pixels.
    /// </summary>
    private double GetOneMinuteBasedOnHeight()
    {
        double oneMinute = 0d;
        var rowDefinitionCount = BackgroundContent.RowDefinitions.Count;
        // Landscape rows cover two hours each (12 × 120) and portrait rows one hour each (24 ×
        // 60), so both layouts span 1440 minutes.
        if (IsLandscape)
        {
            //Total 2hours
            oneMinute = Height / rowDefinitionCount / 120d;
        }
        else
        {
            //Total 1hour
            oneMinute = Height / rowDefinitionCount / 60d;
        }
        return oneMinute;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Skips allocations with zero width, since portrait rows are sized from the width.
        if (width > 0)
        {
            Render(IsLandscape);

            CustomWidth = width;
            if (!IsLandscape)
            {
                //Vertical Day View, need to set proper height according to content
                HeightRequest = (width * BackgroundContent.RowDefinitions.Count) + (BackgroundContent.RowDefinitions.Count * BackgroundContent.RowSpacing);
            }
        }
    }

    /// <summary>
    /// Returns 24 rows, one per hour, each of the given fixed height. An override that changes the
    /// count also changes the per-minute scale, because that scale divides by the row count.
    /// </summary>
    protected virtual RowDefinitionCollection GetVerticalRowDefinition(double height)
    {
        return new RowDefinitionCollection()
        {
            //60 mins 3600 sec
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
            new RowDefinition() { Height = height },
        };
    }

    /// <summary>
    /// Twelve star rows share the available height equally, one row per two hours.
    /// </summary>
    protected virtual RowDefinitionCollection GetHorizontalRowDefinition()
    {
        return new RowDefinitionCollection()
        {
            //2 hour 
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star },
            new RowDefinition() { Height = GridLength.Star }
        };
    }
}
