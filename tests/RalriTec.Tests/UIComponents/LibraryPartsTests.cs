/*
 * These tests cover parts of the calendar library. Its controls take the app's Caption and Small
 * styles, handed over when the harness builds the app. CustomAbsoluteLayout.GetVisibleItems counts
 * each item where it is laid out, after its TranslationY is applied. The week CalendarControl
 * places only this week's events, Sunday to Saturday, in portrait and in landscape. Its info row
 * follows the orientation and the header tap.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UI.Components.Controls;
using UI.Components.Controls.Calendar;
using UI.Components.Models;

namespace RalriTec.Tests.UIComponents;

// The styles handed over by the app, events seen by the overlap check where they were dropped, and the week calendar.
public class LibraryPartsTests
{
    [Fact]
    public async Task Controls_take_the_app_styles_handed_over_at_start()
    {
        // The styles are handed over while the app is built, so the start event is not needed.
        await using var harness = await AppHarness.StartAsync(start: false);
        var (caption, small) = (Application.Current.Resources["Caption"], Application.Current.Resources["Small"]);

        // An EventView's content holds two labels: the first takes Caption and the second takes
        // Small.
        var labels = ((Layout)new EventView(new BasicEventModel { Title = "Ward round" }).Content).Cast<Label>().ToList();
        Assert.Equal(new[] { caption, small }, labels.Select(l => (object)l.Style));
        Assert.Same(caption, new DayView(DateTime.Today).Children.OfType<Label>().First().Style);
    }

    [Fact]
    public void Visible_items_follow_their_translation()
    {
        var layout = new CustomAbsoluteLayout();
        var boxes = new[] { new BoxView(), new BoxView(), new BoxView() };
        for (var i = 0; i < 3; i++)
        {
            AbsoluteLayout.SetLayoutBounds(boxes[i], new Rect(0, i * 500, 100, 100));
            layout.Add(boxes[i]);
        }
        layout.Layout(new Rect(0, 0, 100, 1200));
        // The boxes sit at 0, 500 and 1000, each 100 tall, and only the one at 500 is counted.
        Assert.Equal(new[] { boxes[1] }, layout.GetVisibleItems(450, 300));
        boxes[2].TranslationY = -300;
        // A TranslationY of -300 moves the third box to 700–800, so it is counted too.
        Assert.Equal(new[] { boxes[1], boxes[2] }, layout.GetVisibleItems(450, 300));
        AbsoluteLayout.SetLayoutBounds(boxes[0], new Rect(0, 300, 100, AbsoluteLayout.AutoSize));
        // An AutoSize height takes HeightRequest, so the first box spans 300 to 500 and is counted
        // as well.
        boxes[0].HeightRequest = 200; // laid out from 300 to 500, partly in view
        Assert.Equal(boxes, layout.GetVisibleItems(450, 300));
    }

    [Fact]
    public void Week_calendar_shows_this_weeks_events_and_day_info_in_both_orientations()
    {
        // Subtracting the day-of-week number gives this week's Sunday, because DayOfWeek counts
        // from Sunday as zero.
        var sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        var monday = new BasicEventModel { Title = "Clinic", StartDate = sunday.AddDays(1).AddHours(9) };
        var later = new CriticalEventModel { Title = "Next month", StartDate = monday.StartDate.AddMonths(1) };
        var calendar = new CalendarControl { Events = new() { monday, later }, DaysInfo = new() { [sunday.AddDays(1)] = "8h clinic" } };

        // Portrait shows one hour per row and landscape shows two, with the same checks run for
        // each.
        foreach (var (size, hoursPerRow) in new[] { (new Size(400, 800), 1), (new Size(800, 400), 2) })
        {
            calendar.Layout(new Rect(Point.Zero, size));
            var days = calendar.ContentScroll.Children.OfType<CalendarDayView>().ToList();
            Assert.Equal(Enumerable.Range(0, 7).Select(i => sunday.AddDays(i)), days.Select(d => d.Date));
            // The event a month later lies outside the week, so only Monday's event is placed.
            Assert.Equal(new BaseDragNDropModel[] { monday }, days.SelectMany(d => d.Events));
            var view = days[1].Children.OfType<EventView>().Single();
            Assert.Equal((0d, days[1].Width), (view.X, view.Width));
            // In portrait 24 rows give 9 rows down for 09:00. In landscape 12 rows of two hours
            // give 4.5 rows down.
            Assert.Equal(days[1].Height / (24 / hoursPerRow) * 9 / hoursPerRow, view.Y, 3);
            Assert.Contains(calendar.TimeLine, days[(int)DateTime.Today.DayOfWeek].Children);

            var subHeaders = calendar.Header.SubHeaders.ToList();
            var info = (Label)subHeaders[2].Single();
            // The info row is shown only while the width is less than the height, which means only
            // in portrait.
            Assert.Equal(("8h clinic", size.Width < size.Height), (info.Text, subHeaders[2].IsVisible));
            var toggle = subHeaders[0].GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            toggle.SendTapped();
            // The first tap expands the info to 12 lines and shows it even in landscape. The
            // second tap restores one line and the orientation rule.
            Assert.Equal((true, 12, true), (subHeaders[2].IsExpanded, info.MaxLines, subHeaders[2].IsVisible));
            toggle.SendTapped();
            Assert.Equal((false, 1, size.Width < size.Height), (subHeaders[2].IsExpanded, info.MaxLines, subHeaders[2].IsVisible));
        }

        var unbound = new CalendarControl(); // no Events bound yet
        unbound.Layout(new Rect(0, 0, 400, 800));
        // With no Events set, the calendar still builds all seven days, and each has no events.
        Assert.Equal(7, unbound.ContentScroll.Children.OfType<CalendarDayView>().Count(d => d.Events.Count == 0));
    }
}
