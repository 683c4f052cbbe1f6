using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UI.Components.Controls;
using UI.Components.Controls.Calendar;
using UI.Components.Models;

namespace RalriTec.Tests.UIComponents;

// U1, U2, U5, U8-U10: the styles handed over by the app, the event model, the day grid, the week calendar and the helpers.
public class LibraryPartsTests
{
    [Fact]
    public async Task Controls_take_the_app_styles_handed_over_at_start()
    {
        await using var harness = await AppHarness.StartAsync(start: false);
        var (caption, small) = (Application.Current.Resources["Caption"], Application.Current.Resources["Small"]);

        var labels = ((Layout)new EventView(new BasicEventModel { Title = "Ward round" }).Content).Cast<Label>().ToList();
        Assert.Equal(new[] { caption, small }, labels.Select(l => (object)l.Style));
        Assert.Equal(new[] { 12d, 10d }, labels.Select(l => l.FontSize));
        Assert.Same(caption, new DayView(DateTime.Today).Children.OfType<Label>().First().Style);
    }

    [Fact]
    public async Task Event_model_describes_its_times_checks_its_day_and_clones_into_its_own_kind()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var model = new CriticalEventModel { Title = "Surgery", StartDate = new DateTime(2024, 3, 5, 10, 30, 0) };
        Assert.Equal("10:30 AM - 11:30 AM", model.Description);
        var changed = new List<string>();
        model.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        model.DurationMinutes = 90;
        Assert.Equal("10:30 AM - 12:00 PM", model.Description);
        Assert.Equal(new[] { "DurationMinutes", "Description" }, changed);

        Assert.True(model.CheckDay(new DateTime(2024, 3, 5, 23, 59, 0)));
        Assert.False(model.CheckDay(new DateTime(2024, 4, 5, 10, 30, 0)));

        var copy = Assert.IsType<CriticalEventModel>(model.Clone());
        copy.StartDate = copy.StartDate.AddDays(1);
        Assert.Equal((new DateTime(2024, 3, 5, 10, 30, 0), "Surgery", 90), (model.StartDate, copy.Title, copy.DurationMinutes));
        Assert.Equal(Color.FromArgb("#082fbe"), new EventView(model).BackgroundColor);
        Assert.Equal(Color.FromArgb("#820497"), new EventView(new BasicEventModel()).BackgroundColor);
    }

    [Fact]
    public async Task Day_view_is_24_rows_of_60_and_turns_positions_into_times()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var date = new DateTime(2024, 3, 5, 14, 20, 0);
        var day = new DayView(date);
        var days = new StackLayout { Spacing = 0 };
        days.Add(new DayView(date.AddDays(-1)));
        days.Add(day);
        days.Layout(new Rect(0, 0, 400, 3000));

        Assert.Equal((1440d, 1440d), (day.Y, day.Height));
        var hours = day.Children.OfType<Label>().ToList();
        Assert.Equal(new[] { "Mar 05", "1 am", "12 pm", "11 pm" }, new[] { 0, 1, 12, 23 }.Select(i => hours[i].Text));
        Assert.Equal(new DateTime(2024, 3, 5, 10, 30, 0), day.PositionToDate(630));
        Assert.Equal(90, day.GetDurationBasedOnHeight(90));
        Assert.Equal(new[] { false, true, true, false }, new[] { 1439d, 1440, 2880, 2881 }.Select(day.CheckPosition));
    }

    [Fact]
    public void Minutes_wrap_past_midnight_and_snap_to_15_and_visible_items_follow_translation()
    {
        var date = new DateTime(2024, 3, 5);
        Assert.Equal(new[] { date.AddMinutes(630), date.AddMinutes(30), date.AddMinutes(1410) }, new[] { 630, 1470, -30 }.Select(m => m.PositionToDate(date)));
        Assert.Equal(new[] { 0, -7, 7, -7, 7 }, new[] { 45, 52, 53, 67, 68 }.Select(m => m.MinutesToNearestStep()));

        var layout = new CustomAbsoluteLayout();
        var boxes = new[] { new BoxView(), new BoxView(), new BoxView() };
        for (var i = 0; i < 3; i++)
        {
            AbsoluteLayout.SetLayoutBounds(boxes[i], new Rect(0, i * 500, 100, 100));
            layout.Add(boxes[i]);
        }
        layout.Layout(new Rect(0, 0, 100, 1200));
        Assert.Equal(new[] { boxes[1] }, layout.GetVisibleItems(450, 300));
        boxes[2].TranslationY = -300;
        Assert.Equal(new[] { boxes[1], boxes[2] }, layout.GetVisibleItems(450, 300));
    }

    [Fact]
    public void Week_calendar_shows_this_weeks_events_and_day_info_in_both_orientations()
    {
        var sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        var monday = new BasicEventModel { Title = "Clinic", StartDate = sunday.AddDays(1).AddHours(9) };
        var later = new CriticalEventModel { Title = "Next month", StartDate = monday.StartDate.AddMonths(1) };
        var calendar = new CalendarControl { Events = new() { monday, later }, DaysInfo = new() { [sunday.AddDays(1)] = "8h clinic" } };

        foreach (var (size, hoursPerRow) in new[] { (new Size(400, 800), 1), (new Size(800, 400), 2) })
        {
            calendar.Layout(new Rect(Point.Zero, size));
            var days = calendar.ContentScroll.Children.OfType<CalendarDayView>().ToList();
            Assert.Equal(Enumerable.Range(0, 7).Select(i => sunday.AddDays(i)), days.Select(d => d.Date));
            Assert.Equal(new BaseDragNDropModel[] { monday }, days.SelectMany(d => d.Events));
            var view = days[1].Children.OfType<EventView>().Single();
            Assert.Equal((0d, days[1].Width), (view.X, view.Width));
            Assert.Equal(days[1].Height / (24 / hoursPerRow) * 9 / hoursPerRow, view.Y, 3);
            Assert.Contains(calendar.TimeLine, days[(int)DateTime.Today.DayOfWeek].Children);

            var subHeaders = calendar.Header.SubHeaders.ToList();
            var info = (Label)subHeaders[2].Single();
            Assert.Equal(("8h clinic", size.Width < size.Height), (info.Text, subHeaders[2].IsVisible));
            var toggle = subHeaders[0].GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            toggle.SendTapped();
            Assert.Equal((true, 12, true), (subHeaders[2].IsExpanded, info.MaxLines, subHeaders[2].IsVisible));
            toggle.SendTapped();
            Assert.Equal((false, 1, size.Width < size.Height), (subHeaders[2].IsExpanded, info.MaxLines, subHeaders[2].IsVisible));
        }
    }
}
