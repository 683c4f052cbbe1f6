/*
 * Draws a week view: an hours column plus seven day columns under a header that spans the whole
 * control. Nothing is built in the constructor. The first size allocation, and every later switch
 * between portrait and landscape, rebuilds the content grid. In portrait the grid sits inside a
 * vertical ScrollView; in landscape it is placed directly in row 1. RenderCells then creates the
 * hour and day views, takes each day's date from the header, and hands every day its events. The
 * day matching today's day of month also receives the shared TimeLine.
 */
namespace UI.Components.Controls.Calendar;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UI.Components.Models;
using Microsoft.Maui.ApplicationModel;

public class CalendarControl : Grid
{
    /// <summary>
    /// The change callback passes a new dictionary on to the header; a value that is not a
    /// Dictionary, such as null, is ignored.
    /// </summary>
    public static readonly BindableProperty DaysInfoProperty = BindableProperty.Create(
        nameof(DaysInfo),
        typeof(Dictionary<DateTime, string>),
        typeof(CalendarControl),
        new Dictionary<DateTime, string>(),
        BindingMode.TwoWay,
        null,
        (bindable, _, newValue) =>
        {
            if (bindable is not CalendarControl calendar)
            {
                return;
            }

            if (newValue is Dictionary<DateTime, string> newDaysInfo)
            {
                calendar.Header.SetDaysInfo(newDaysInfo);
            }
        });
    public static readonly BindableProperty EventsProperty = BindableProperty.Create(nameof(Events), typeof(ObservableCollection<BaseDragNDropModel>), typeof(CalendarControl), null, BindingMode.TwoWay);

    public CalendarControl()
    {
        ColumnSpacing = 0;
        RowSpacing = 0;
        Padding = new Thickness(1);
        RowDefinitions = GetRowDefinition();

        // A zero left offset makes the line start at the edge of the day column it is placed in.
        TimeLine = new TimeNowLine(0);
        // The header is only created here; it is added to Children when the layout is first built.
        Header = new CalendarHeader();

        BackgroundColor = Color.FromHex("#004D9B");
    }

    /// <summary>
    /// Stays null until the first size allocation, so the first allocation never equals it and
    /// always triggers a build.
    /// </summary>
    public bool? IsLandscape { get; private set; } = null;
    public ScrollView ScrollView { get; private set; }
    public Grid ContentScroll { get; private set; }
    public TimeNowLine TimeLine { get; }
    public CalendarHeader Header { get; private set; }
    public ContentView HeaderContent { get; private set; }

    /// <summary>
    /// Builds the portrait layout. If a content grid already exists, the previous layout was
    /// landscape, so the grid was a direct child and is removed from Children here.
    /// </summary>
    private void UseScroll()
    {
        if (ContentScroll is not null)
        {
            ContentScroll.Children.ToList().ForEach(x =>
            {
                if (x is CalendarDayView day)
                {
                    day.ClearChild();
                }
            });

            ContentScroll.Children.Clear();
            Children.Remove(ContentScroll);
            ContentScroll = null;

            Children.Remove(HeaderContent);
            Children.Remove(Header);
        }

        ContentScroll = CreateContent();

        ScrollView = new ScrollView
        {
            Content = ContentScroll,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            Orientation = ScrollOrientation.Vertical
        };

        // HeaderContent is a spacer whose height follows Header.HeaderHeight, so the Auto row 0
        // takes the header's height.
        HeaderContent = new ContentView();
        HeaderContent.SetBinding(HeightRequestProperty, new Binding
        {
            Source = Header,
            Path = nameof(Header.HeaderHeight),
        });
        SetRow(HeaderContent, 0);
        Children.Add(HeaderContent);

        SetRow(ScrollView, 1);
        SetColumn(ScrollView, 1);
        Children.Add(ScrollView);

        // Header spans both rows and is added last, so it is drawn above the spacer and the
        // content.
        SetRow(Header, 0);
        SetRowSpan(Header, 2);
        Children.Add(Header);
    }

    /// <summary>
    /// Builds the landscape layout, tearing down a previous portrait ScrollView first. Each day is
    /// cleared before the children are dropped.
    /// </summary>
    private void RemoveScroll()
    {
        if (ScrollView is not null && Children.Contains(ScrollView))
        {
            ContentScroll.Children.ToList().ForEach(x =>
            {
                if (x is CalendarDayView day)
                {
                    day.ClearChild();
                }
            });

            ContentScroll.Children.Clear();
            ScrollView.Content = null;
            ContentScroll = null;

            Children.Remove(ScrollView);

            Children.Remove(HeaderContent);
            Children.Remove(Header);
        }

        ContentScroll = CreateContent();
        SetRow(ContentScroll, 1);
        SetColumn(ContentScroll, 1);
        Children.Add(ContentScroll);

        HeaderContent = new ContentView();
        HeaderContent.SetBinding(HeightRequestProperty, new Binding
        {
            Source = Header,
            Path = nameof(Header.HeaderHeight),
        });
        SetRow(HeaderContent, 0);
        Children.Add(HeaderContent);

        SetRow(Header, 0);
        SetRowSpan(Header, 2);
        Children.Add(Header);
    }

    private Grid CreateContent()
    {
        // A spacing of 1 on a coloured background leaves one-unit gaps between cells that act as
        // grid lines.
        return new Grid
        {
            ColumnDefinitions = GetColumnDefinition(),
            ColumnSpacing = 1,
            RowSpacing = 1
        };
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // For example, width 800 and height 600 give landscape, and width 400 and height 800 give
        // portrait. A size change that keeps the orientation returns early and leaves the cells
        // untouched.
        var isLandscape = height < width;

        if (isLandscape == IsLandscape)
        {
            return;
        }

        IsLandscape = isLandscape;

        if (isLandscape)
        {
            RemoveScroll();
        }
        else
        {
            UseScroll();
        }

        // Hour views are unsubscribed before they are dropped, so replaced views no longer call
        // Hours_PropertyChanged.
        Header.Clear();
        ContentScroll.Children.ToList().ForEach(x =>
        {
            if (x is CalendarDayView day)
            {
                day.ClearChild();
            }
            else if (x is CalendarHoursView hour)
            {
                hour.PropertyChanged -= Hours_PropertyChanged;
            }
        });

        ContentScroll.Children.Clear();
        RenderCells();
    }

    /// <summary>
    /// Needs IsLandscape to be set already, because the casts to bool throw on null. Column i takes
    /// its date from Header.Headers[i], so the header must have rendered at least eight entries,
    /// each with a date.
    /// </summary>
    private void RenderCells()
    {
        Header.RenderCells((bool)IsLandscape);

        if (!ContentScroll.Children.Any())
        {
            for (int i = 0; i < ContentScroll.ColumnDefinitions.Count; i++)
            {
                if (i == 0)
                {
                    var hour = new CalendarHoursView((bool)IsLandscape);
                    SetColumn(hour, i);
                    ContentScroll.Children.Add(hour);
                    hour.PropertyChanged += Hours_PropertyChanged;
                }
                else
                {
                    var date = Header.Headers[i].Date;
                    var day = new CalendarDayView((bool)IsLandscape, date.Value);
                    SetColumn(day, i);
                    ContentScroll.Children.Add(day);

                    // The hours column's cell height is bound to the first day's CustomWidth, so
                    // hour rows track the width of a day column.
                    if (i == 1)
                    {
                        var hour = ContentScroll.Children.FirstOrDefault(x => x is CalendarHoursView) as CalendarHoursView;
                        hour.SetBinding(CalendarHoursView.CellHeightProperty, new Binding
                        {
                            Source = day,
                            Path = nameof(day.CustomWidth),
                        });
                    }
                }
            }
        }
        else
        {
            // When cells already exist, they are re-rendered in place for the current orientation.
            ContentScroll.Children?.ToList().ForEach(x =>
           {
               if (x is CalendarDayView day)
               {
                   day.Render((bool)IsLandscape);
               }
               else if (x is CalendarHoursView hour)
               {
                   hour.Render((bool)IsLandscape);
               }
           });
        }

        foreach (var item in ContentScroll.Children)
        {
            if (item is CalendarDayView dayView)
            {
                if (dayView.Date.Day == DateTime.Today.Day)
                {
                    dayView.SetTimeLine(TimeLine);
                }

                // Events are matched on the calendar date of StartDate. A null Events collection
                // gives each day an empty list.
                var list = Events?.Where(x => x.StartDate.Date == dayView.Date.Date).ToList() ?? new();
                dayView.SetEvents(list);
            }
        }
    }

    /// <summary>
    /// When the hours column changes width, the first sub-header is animated to the same width on
    /// the main thread, so the header's leading cell stays aligned with the column below.
    /// </summary>
    private void Hours_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Width")
        {
            if (sender is CalendarHoursView hours)
            {
                var subHeader = Header.SubHeaders.First();
                MainThread.InvokeOnMainThreadAsync(() => ExtraAnimations.WidthTo(subHeader, hours.Width));
            }
        }
    }

    /// <summary>
    /// Column 0 is Auto for the hours view. The seven Star columns split the remaining width
    /// equally, one per day.
    /// </summary>
    private static ColumnDefinitionCollection GetColumnDefinition()
    {
        return new()
        {
            new ColumnDefinition
            {
                Width = GridLength.Auto
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            },
            new ColumnDefinition
            {
                Width = GridLength.Star
            }
        };
    }

    private static RowDefinitionCollection GetRowDefinition()
    {
        return new()
        {
            new RowDefinition
            {
                Height = GridLength.Auto
            },
            new RowDefinition
            {
                Height = GridLength.Star
            }
        };
    }

    public ObservableCollection<BaseDragNDropModel> Events
    {
        get { return (ObservableCollection<BaseDragNDropModel>)GetValue(EventsProperty); }
        set { SetValue(EventsProperty, value); }
    }

    public Dictionary<DateTime, string> DaysInfo
    {
        get => (Dictionary<DateTime, string>)GetValue(DaysInfoProperty);

        set => SetValue(DaysInfoProperty, value);
    }
}
