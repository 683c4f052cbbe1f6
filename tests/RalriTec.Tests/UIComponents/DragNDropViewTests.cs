/*
 * These tests exercise the tap, drag and resize handles of an event placed on the endless day
 * schedule. Tapped builds the schedule with InfiniteScrollViewTests.Shown and scrolls up once so
 * that later finger scrolls are taken. It then puts the event 300 px below the top of the view and
 * taps it. Pan sends the start and the running steps but leaves the gesture open, so a test can
 * check the error state before completing it. Drop completes the gesture. One pixel stands for one
 * minute, and drops round to the nearest 15 minutes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using UI.Components.Controls;
using UI.Components.Models;
using static RalriTec.Tests.UIComponents.InfiniteScrollViewTests;

namespace RalriTec.Tests.UIComponents;

// A tap shows the handles; the middle pans the event, the handles resize it, 15-minute steps; the stand-in reports
// Android, where the library adds up each step's TotalY, so each SendPan carries that step's movement.
public class DragNDropViewTests
{
    /// <summary>
    /// The handles sit in an EventView that becomes the content of TemporaryDnDView once the event
    /// is tapped.
    /// </summary>
    private static EventView Handles(DragNDropView view) => (EventView)view.TemporaryDnDView.Content;

    private static PanGestureRecognizer Pan(View handle, params double[] steps)
    {
        var pan = handle.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
        pan.SendPan(GestureStatus.Started);
        foreach (var step in steps) pan.SendPan(GestureStatus.Running, 0, step);
        return pan;
    }

    private static void Drop(View handle, params double[] steps) => Pan(handle, steps).SendPan(GestureStatus.Completed);

    /// <summary>
    /// The tapped model is put first in the collection, and the other models follow it.
    /// </summary>
    private static async Task<(ScheduleTimeCalendar, DragNDropView)> Tapped(BaseDragNDropModel model, params BaseDragNDropModel[] others)
    {
        var calendar = await Shown(new ObservableCollection<BaseDragNDropModel>(others.Prepend(model)));
        await ScrolledUp(calendar); // a finger scroll is taken from here on
        var view = Views(calendar).Single(v => v.EventModel == model);
        // After this scroll the event sits 300 px below the top of the view, which is where its
        // handles appear.
        await calendar.ItemsScrollView.ScrollToAsync(0, Top(view) - 300, false);
        ((View)view.Content).GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped();
        return (calendar, view);
    }

    [Fact]
    public async Task Tap_shows_handles_then_a_pan_moves_and_a_handle_resizes_the_event_in_15_minute_steps()
    {
        // The invariant culture fixes the label format to 09:45 AM, whatever the machine's culture
        // is.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var model = new BasicEventModel { Title = "Clinic", StartDate = DateTime.Today.AddHours(9) };
        var (calendar, view) = await Tapped(model);
        try
        {
            Assert.Contains(view.TemporaryDnDView, calendar.Children);
            Assert.Equal(0.5, view.Opacity);
            // The handles take the event's place in view, 300 px down, and its 60-minute default
            // height.
            Assert.Equal((300d, 60d), (view.TemporaryDnDView.Y, view.TemporaryDnDView.Height));

            // The two steps add up to 40 px, so 09:00 plus 40 minutes gives 09:40, which rounds to
            // 09:45.
            Drop(Handles(view).TempMiddleDnDView, 20, 20);
            Assert.Equal(DateTime.Today.AddHours(9).AddMinutes(45), model.StartDate);
            Assert.Equal(Day(calendar, DateTime.Today).Y + 9 * 60 + 45, Top(view));
            Assert.Equal("09:45 AM - 10:45 AM", ((Label)((Layout)Handles(view).TempMiddleDnDView)[1]).Text);

            // Stretching the bottom by 25 px gives 60 + 25 = 85 minutes, which rounds to 90, so
            // the event now ends at 11:15.
            Drop(Handles(view).TempBottomResizeView, 25);
            Assert.Equal((DateTime.Today.AddHours(9).AddMinutes(45), 90), (model.StartDate, model.DurationMinutes));
            Assert.Equal("09:45 AM - 11:15 AM", model.Description);

            // Pulling the top up 50 px gives 08:55, which rounds to 09:00. The end stays at 11:15,
            // so the length becomes 135 minutes.
            Drop(Handles(view).TempTopResizeView, -50);
            Assert.Equal((DateTime.Today.AddHours(9), 135), (model.StartDate, model.DurationMinutes));

            calendar.ItemsScrollView.SendScrolled(0, calendar.ItemsScrollView.ScrollY + 5); // a finger scroll hides the handles
            Assert.Null(view.TemporaryDnDView);
            Assert.Equal(1, view.Opacity);
        }
        finally { calendar.ItemsScrollView.Dispose(); }
    }

    [Fact]
    public async Task A_drop_or_resize_onto_another_event_goes_back_and_a_drop_past_midnight_moves_it_to_the_next_day()
    {
        var late = new BasicEventModel { Title = "Night shift", StartDate = DateTime.Today.AddHours(22) };
        var changes = new List<string?>();
        late.PropertyChanged += (_, e) => changes.Add(e.PropertyName); // a library user watching the model
        var other = new CriticalEventModel { Title = "Handover", StartDate = DateTime.Today.AddHours(20) };
        var next = new BasicEventModel { Title = "Ward round", StartDate = DateTime.Today.AddDays(1).AddHours(2) };
        var (calendar, view) = await Tapped(late, other, next);
        try
        {
            // The move totals -100 px, so 22:00 becomes 20:20, which overlaps the Handover from
            // 20:00 to 21:00.
            var pan = Pan(Handles(view).TempMiddleDnDView, -50, -50);
            Assert.True(Handles(view).IsErrorState);
            pan.SendPan(GestureStatus.Completed);
            Assert.Equal(DateTime.Today.AddHours(22), late.StartDate);
            Assert.Equal(Day(calendar, DateTime.Today).Y + 22 * 60, Top(view));
            Assert.Equal(Color.FromArgb("#820497"), Handles(view).BackgroundColor); // back to a basic event's colour

            // After the first step the start is 21:10, still clear of the Handover. After -70 px
            // it is 20:50, inside it.
            pan = Pan(Handles(view).TempTopResizeView, -50, -20); // the second step reaches into the Handover
            Assert.True(Handles(view).IsErrorState);
            pan.SendPan(GestureStatus.Completed);
            Assert.Equal((DateTime.Today.AddHours(22), 60), (late.StartDate, late.DurationMinutes));
            // Neither reverted gesture raised PropertyChanged on the model.
            Assert.Empty(changes);

            // The steps total 153 px, so 22:00 plus 153 minutes is 00:33 the next day, which
            // rounds to 00:30.
            Drop(Handles(view).TempMiddleDnDView, 60, 60, 33);
            var tomorrow = Day(calendar, DateTime.Today.AddDays(1));
            Assert.Equal((DateTime.Today.AddDays(1).AddMinutes(30), 60), (late.StartDate, late.DurationMinutes));
            Assert.Contains(view, tomorrow.Events);
            Assert.DoesNotContain(view, Day(calendar, DateTime.Today).Events);

            // The event ends at 01:30, and stretching it 40 px pushes its end past the Ward
            // round's 02:00 start.
            pan = Pan(Handles(view).TempBottomResizeView, 20, 20); // the second step reaches into the Ward round
            Assert.True(Handles(view).IsErrorState);
            pan.SendPan(GestureStatus.Completed);
            Assert.Equal(60, late.DurationMinutes);

            calendar.ItemsScrollView.SendScrolled(0, 1000); // a day added above moves the dropped event along with its day
            // An event starting at 00:30 sits 30 px below the top of its day.
            Assert.Equal(Day(calendar, DateTime.Today.AddDays(1)).Y + 30, Top(view));
        }
        finally { calendar.ItemsScrollView.Dispose(); }
    }
}
