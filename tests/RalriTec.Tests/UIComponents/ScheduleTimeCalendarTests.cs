using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UI.Components.Controls;
using UI.Components.Models;

namespace RalriTec.Tests.UIComponents;

// U3/U5: the endless day schedule lays its days out 60 px per hour and places a bound event on its day at its start time.
public class ScheduleTimeCalendarTests
{
    [Fact]
    public void Bound_event_is_placed_on_its_day_at_its_time()
    {
        var start = DateTime.Today.AddHours(10).AddMinutes(30);
        var model = new BasicEventModel { Title = "Ward round", StartDate = start, DurationMinutes = 90 };
        var calendar = new ScheduleTimeCalendar { Events = new ObservableCollection<BaseDragNDropModel> { model } };
        try
        {
            calendar.Layout(new Rect(0, 0, 400, 800));

            var content = (Grid)calendar.ItemsScrollView.Content;
            var days = content.Children.OfType<StackLayout>().Single().Children.Cast<DayView>().ToList();
            Assert.Equal(new[] { -2, -1, 0, 1, 2 }, days.Select(d => (d.Date.Date - DateTime.Today).Days));
            var today = days[2];
            Assert.Equal((2 * 1440d, 1440d), (today.Y, today.Height));

            var view = content.Children.OfType<CustomAbsoluteLayout>().Single().Children.OfType<DragNDropView>().Single();
            Assert.Same(model, view.EventModel);
            Assert.Equal(new Rect(0, today.Y + 10 * 60 + 30, 400, 90), view.Bounds);
        }
        finally
        {
            calendar.ItemsScrollView.Dispose();
        }
    }
}
