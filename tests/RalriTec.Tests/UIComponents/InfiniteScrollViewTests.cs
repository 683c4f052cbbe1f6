/*
 * These helpers and tests cover ScheduleTimeCalendar with one pixel per minute, so each day is
 * 1440 px tall. Shown lays the calendar out at 400 by 800 and waits until it has scrolled to now.
 * When given a list, Shown also hooks LoadEventsCommand so that each date asked for is recorded
 * and gets a "Loaded" event at 09:00. Days, Views and Day find the day views and event views
 * inside the scroll view's grid. DragNDropViewTests reuse these helpers through a static import.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UI.Components.Controls;
using UI.Components.Models;

namespace RalriTec.Tests.UIComponents;

// The endless day schedule as a caller places it: scrolled to now once shown, a day added at either end on a finger scroll
// (asking LoadEventsCommand for it), Events bound two-way, the now line following its day and its minute.
public class InfiniteScrollViewTests
{
    internal static async Task<ScheduleTimeCalendar> Shown(ObservableCollection<BaseDragNDropModel> events, List<DateTime> asked = null)
    {
        var calendar = new ScheduleTimeCalendar { Events = events };
        if (asked != null)
            calendar.LoadEventsCommand = new Command<DateTime[]>(dates =>
            {
                asked.AddRange(dates);
                // Each date requested gets an event added to the bound collection, so the new day
                // shows what the command loaded.
                foreach (var date in dates) events.Add(new BasicEventModel { Title = "Loaded", StartDate = date.Date.AddHours(9) });
            });
        calendar.Layout(new Rect(0, 0, 400, 800));
        // A ScrollY above zero marks the first scroll to now, and only after it can a finger
        // scroll be taken.
        await AppHarness.WaitUntil(() => calendar.ItemsScrollView.ScrollY > 0);
        return calendar;
    }

    // The scroll handler is hooked right after the scroll to now: a finger scroll back to the middle and up onto the first
    // day is sent until it is taken, which adds a day above.
    internal static Task ScrolledUp(ScheduleTimeCalendar calendar)
    {
        var count = Days(calendar).Count;
        return AppHarness.WaitUntil(() =>
        {
            // Scrolling to 3000 and then back to 1000 counts as a finger scroll near the top. The
            // pair is repeated until the day count grows by exactly one.
            calendar.ItemsScrollView.SendScrolled(0, 3000);
            calendar.ItemsScrollView.SendScrolled(0, 1000);
            return Days(calendar).Count == count + 1;
        });
    }

    internal static List<DayView> Days(ScheduleTimeCalendar c) =>
        ((Grid)c.ItemsScrollView.Content).Children.OfType<StackLayout>().Single().Children.Cast<DayView>().ToList();

    internal static List<DragNDropView> Views(ScheduleTimeCalendar c) =>
        ((Grid)c.ItemsScrollView.Content).Children.OfType<CustomAbsoluteLayout>().Single().Children.OfType<DragNDropView>().ToList();

    internal static DayView Day(ScheduleTimeCalendar c, DateTime date) => Days(c).Single(d => d.CheckDay(date));

    /// <summary>
    /// Events and days are moved by translation, so a view's place on screen is Y plus
    /// TranslationY.
    /// </summary>
    internal static double Top(View v) => v.Y + v.TranslationY;

    [Fact]
    public async Task Shown_at_now_where_the_now_line_follows_its_minute_and_a_finger_scroll_near_an_end_adds_a_day_that_the_command_fills()
    {
        var asked = new List<DateTime>();
        var calendar = await Shown(new ObservableCollection<BaseDragNDropModel>(), asked);
        var scroll = calendar.ItemsScrollView;
        try
        {
            // Showing the calendar asks for five days, from two days back to two days ahead.
            Assert.Equal(new[] { -2, -1, 0, 1, 2 }, asked.Select(d => (d.Date - DateTime.Today).Days));
            var line = scroll.TimeLine;
            double AtItsMinute() => Day(calendar, line.Date).Y + line.Date.Hour * 60 + line.Date.Minute;
            Assert.Equal(AtItsMinute(), line.Y);
            // The line is centred in the 800 px view, so its middle sits about 400 px below
            // ScrollY.
            Assert.InRange(line.Y + line.Height / 2 - scroll.ScrollY, 399, 401); // centred (the line may have moved a minute since)

            await ScrolledUp(calendar);
            Assert.Equal(DateTime.Today.AddDays(-3), asked.Last().Date);
            // 2440 is the finger scroll's 1000 plus one 1440 px day added above, which keeps the
            // same content in view.
            Assert.Equal(2440, scroll.ScrollY);
            Assert.Equal(AtItsMinute(), line.Y); // moved down along with its day

            line.UpdateDate(line.Date.AddMinutes(1)); // as each minute does
            Day(calendar, line.Date).SetTimeLine(line);
            Assert.Equal(AtItsMinute(), line.Y);

            // Scrolling to 6500 is near the bottom, so a day is added below and asked for.
            scroll.SendScrolled(0, 6500);
            var added = Days(calendar).Last();
            Assert.Equal(added.Date.Date, asked.Last().Date);
            Assert.Equal(new[] { -3, -2, -1, 0, 1, 2, 3 }, Days(calendar).Select(d => (d.Date.Date - DateTime.Today).Days));
            var loaded = Views(calendar).Single(v => v.EventModel.StartDate == added.Date.Date.AddHours(9));
            // The loaded event starts at 09:00, which is 540 px below the top of its day.
            Assert.Equal(added.Y + 9 * 60, Top(loaded));
            Assert.Contains(loaded, added.Events);
        }
        finally { scroll.Dispose(); }
    }

    [Fact]
    public async Task Events_added_later_or_replaced_stay_on_their_days_and_flow_both_ways()
    {
        var tomorrow = DateTime.Today.AddDays(1);
        var first = new BasicEventModel { Title = "First", StartDate = tomorrow.AddHours(8), DurationMinutes = 90 };
        var events = new ObservableCollection<BaseDragNDropModel> { first };
        var calendar = await Shown(events);
        var scroll = calendar.ItemsScrollView;
        try
        {
            // An event at 08:00 lasting 90 minutes is laid out 480 px into its day, 90 px tall and
            // the full 400 px wide.
            Assert.Equal(new Rect(0, Day(calendar, tomorrow).Y + 480, 400, 90), Views(calendar).Single().Bounds);
            var second = new CriticalEventModel { Title = "Second", StartDate = tomorrow.AddHours(12) };
            events.Add(second);
            Assert.Equal(Day(calendar, tomorrow).Y + 720, Top(Views(calendar).Single(v => v.EventModel == second)));

            await ScrolledUp(calendar); // every day moves down and takes its events along
            var day = Day(calendar, tomorrow);
            Assert.Equal(new[] { day.Y + 480, day.Y + 720 }, Views(calendar).Select(Top));
            events.Remove(second);
            Assert.Equal(new[] { first }, Views(calendar).Select(v => v.EventModel));
            events.Clear();
            Assert.Empty(Views(calendar));

            var replaced = new ObservableCollection<BaseDragNDropModel> { new BasicEventModel { StartDate = DateTime.Today.AddHours(10) } };
            calendar.Events = replaced;
            Assert.Same(replaced, scroll.Events);
            // Replacing Events keeps the six days already built: the first five plus the one added
            // by ScrolledUp.
            Assert.Equal(6, Days(calendar).Count);
            // 10:00 today is 600 px below the top of today's day.
            Assert.Equal(Day(calendar, DateTime.Today).Y + 600, Top(Views(calendar).Single()));

            var fromScroll = new ObservableCollection<BaseDragNDropModel>();
            scroll.Events = fromScroll;
            // A collection set on the scroll view is passed back to the calendar's Events, so the
            // binding works both ways.
            Assert.Same(fromScroll, calendar.Events);
            Assert.Empty(Views(calendar));
        }
        finally { scroll.Dispose(); }
    }
}
