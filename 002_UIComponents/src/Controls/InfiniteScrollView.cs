/*
 * Shows a vertical calendar of day views that grows by one day at either end while scrolling.
 * Event views sit in a layer over the days, and a current-time line sits on top. A bound
 * collection of models becomes drag views, grouped by start day and handed to the matching day,
 * and later collection changes add or remove them. A bound command receives the dates of the
 * loaded days when it is set, then each newly added day. A minute-aligned timer moves the time
 * line, and drag views call back to turn their position and height into start times and durations.
 */
using Microsoft.Maui.Graphics.Text;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UI.Components.Models;

namespace UI.Components.Controls
{
    public class InfiniteScrollView : ScrollView, IDisposable
    {
        /// <summary>
        /// Replacing the collection unhooks the old one and clears all overlay children before the
        /// new items are added, so views from two collections never mix.
        /// </summary>
        public static readonly BindableProperty EventsProperty =
        BindableProperty.Create(
            "Events", typeof(ObservableCollection<BaseDragNDropModel>), typeof(InfiniteScrollView), defaultValue: null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as InfiniteScrollView;
                if (control != null)
                {
                    var old = oldValue as ObservableCollection<BaseDragNDropModel>;
                    if (old != null)
                    {
                        old.CollectionChanged -= control.Events_CollectionChanged;
                        control._dragNDropContent.Children.Clear();
                    }
                    var newEvents = newValue as ObservableCollection<BaseDragNDropModel>;
                    if (newEvents != null)
                    {
                        newEvents.CollectionChanged += control.Events_CollectionChanged;
                        control.AssignEvents(newEvents);
                    }
                }
            });

        /// <summary>
        /// Setting the command executes it at once with the dates of every loaded day (five right
        /// after construction); later day additions pass one date each.
        /// </summary>
        public static readonly BindableProperty LoadEventsCommandProperty =
        BindableProperty.Create(
            "LoadEventsCommand", typeof(ICommand), typeof(InfiniteScrollView), defaultValue: null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as InfiniteScrollView;
                if (control != null)
                {
                    var command = newValue as ICommand;
                    if (command != null)
                    {
                        var loadedItemDates = control._daysStackLayout.Children.Select(x => ((DayView)x).Date).ToArray();
                        command.Execute(loadedItemDates);
                    }
                }
            });

        private StackLayout _daysStackLayout;
        private CustomAbsoluteLayout _dragNDropContent = null;
        /// <summary>
        /// Only the double overload of ScrollToAsync sets this to Programmatically; while it is,
        /// scrolling does not clear drag effects.
        /// </summary>
        private ScrollTypeEnum _scrollType = ScrollTypeEnum.User;
        private System.Timers.Timer _timer;
        /// <summary>
        /// True until the first tick, which lands on the next whole minute and swaps in a steady
        /// one-minute timer.
        /// </summary>
        private bool _calibrateTimer;

        public InfiniteScrollView(AbsoluteLayout rootContainer)
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never;

            RootContainer = rootContainer;

            _calibrateTimer = true;
            TimeLine = new TimeNowLine(DragNDropView.DEFAULT_LEFT_MARGIN_CONST);

  

            // The first interval runs to the next minute boundary: at 10:15:45 it is (60 - 45) *
            // 1000 = 15000 ms.
            _timer = new System.Timers.Timer(((60 - DateTime.Now.Second )* 1000));
            _timer.Elapsed += OnMinuteChanged;
            _timer.Start();

            // Starts with today and two days either side, with today holding the time line; days
            // are only added at the ends, so children stay in date order one day apart.
            _daysStackLayout = new StackLayout() { Spacing = 0 };
            _daysStackLayout.Children.Add(new DayView(DateTime.Now.AddDays(-2)));
            _daysStackLayout.Children.Add(new DayView(DateTime.Now.AddDays(-1)));
            var dayView = new DayView(DateTime.Now);
            dayView.SetTimeLine(TimeLine);
            _daysStackLayout.Children.Add(dayView);
            _daysStackLayout.Children.Add(new DayView(DateTime.Now.AddDays(1)));
            _daysStackLayout.Children.Add(new DayView(DateTime.Now.AddDays(2)));

            _dragNDropContent = new CustomAbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(_daysStackLayout, new Rect(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(_daysStackLayout, AbsoluteLayoutFlags.All);
            // Tapping the overlay clears any temporary drag view.
            _dragNDropContent.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    RemoveDragNDropEffect();
                })
            });


            // The layers share one grid cell in add order: days at the back, event views over
            // them, and the time line on top, which lets input pass through.
            Grid grid = new Grid();
            grid.Children.Add(_daysStackLayout);
            grid.Children.Add(_dragNDropContent);

            AbsoluteLayout linesLayout = new AbsoluteLayout() { InputTransparent = true };
            AbsoluteLayout.SetLayoutBounds(linesLayout, new Rect(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(linesLayout, AbsoluteLayoutFlags.All);
            linesLayout.Children.Add(TimeLine);
            grid.Children.Add(linesLayout);

            Content = grid;

            Loaded += ControlLoaded;
        }

        public AbsoluteLayout RootContainer { get; }

        public TimeNowLine TimeLine { get; }

        /// <summary>
        /// Picks the day by dividing the view's content Y by the first day's height, so all days
        /// are taken to be equally tall. The temporary view's Y is in viewport terms, so ScrollY is
        /// added and the day's Y subtracted to get an offset that PositionToDate reads as minutes.
        /// Offset and height are both snapped to 15 minutes: an offset of 98 becomes 105, giving
        /// 01:45.
        /// </summary>
        public void CalculateTemporaryTime(DragNDropView dragNDropView, double newHeight)
        {
            var dayView = _daysStackLayout.First() as DayView;
            int days = (int)((dragNDropView.Y + dragNDropView.TranslationY) / dayView.CustomHeight);

            var newDate = dayView.Date.AddDays(days);
            var parent = _daysStackLayout.Children.FirstOrDefault(x => x is DayView dv && dv.CheckDay(newDate)) as DayView;
            var y = (int)Math.Round(dragNDropView.TemporaryDnDView.Y + dragNDropView.TemporaryDnDView.TranslationY + dragNDropView.InfiniteView.ScrollY - parent.Y);
            var finalHeight = (int)Math.Round(newHeight);
            dragNDropView.TemporaryEventModel.StartDate = (y + y.MinutesToNearestStep()).PositionToDate(parent.Date);
            dragNDropView.TemporaryEventModel.DurationMinutes = parent.GetDurationBasedOnHeight(finalHeight + finalHeight.MinutesToNearestStep());
        }

        /// <summary>
        /// Finds the target day as CalculateTemporaryTime does. If its day of month differs from
        /// the event's start, the view moves from the old day to the new one before start and
        /// duration are recomputed from its final position and height.
        /// </summary>
        public void UpdateNewDate(DragNDropView dragNDropView)
        {
            var dayView = _daysStackLayout.First() as DayView;
            int days = (int)((dragNDropView.Y + dragNDropView.TranslationY) / dayView.CustomHeight);

            var newDate = dayView.Date.AddDays(days);
            var parent = _daysStackLayout.Children.FirstOrDefault(x => x is DayView dv && dv.CheckDay(newDate)) as DayView;

            if (parent.Date.Day != dragNDropView.EventModel.StartDate.Day)
            {
                var oldParent = _daysStackLayout.Children.FirstOrDefault(x => x is DayView dv && dv.CheckDay(dragNDropView.EventModel.StartDate)) as DayView;
                oldParent.RemoveEvent(dragNDropView);
                parent.AddEvent(dragNDropView);
            }
            dragNDropView.EventModel.StartDate = parent.PositionToDate(dragNDropView.Y + dragNDropView.TranslationY - parent.Y);
            dragNDropView.EventModel.DurationMinutes = parent.GetDurationBasedOnHeight(dragNDropView.Height);
        }

        /// <summary>
        /// Unsubscribes so this runs once. The centering scroll is queued on the main thread, and
        /// Scrolled is attached only after it finishes, so the initial scroll does not load days.
        /// </summary>
        private void ControlLoaded(object sender, EventArgs e)
        {
            Loaded -= ControlLoaded;

            Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await ScrollToAsync(TimeLine, ScrollToPosition.Center, false);
                    Scrolled += OnScrollViewScrolled;
                });
            });
        }

        /// <summary>
        /// Hides the base overload so scrolls through it are flagged; scrolls to an element do not
        /// set the flag.
        /// </summary>
        public async Task ScrollToAsync(double x, double y, bool animate)
        {
            _scrollType = ScrollTypeEnum.Programmatically;
            await base.ScrollToAsync(x, y, animate);
            _scrollType = ScrollTypeEnum.User;
        }

        /// <summary>
        /// Near the top, a day is inserted above and the position is pushed down by one day's
        /// height, so the same content stays in view: with days 1440 high, ScrollY 300 becomes
        /// 1740. Near the bottom, the day under the current ScrollY is found before appending and
        /// is scrolled back into view.
        /// </summary>
        private async void OnScrollViewScrolled(object sender, ScrolledEventArgs e)
        {
            if (_scrollType == ScrollTypeEnum.User)
            {
                RemoveDragNDropEffect();
            }

            var dayHeight = (_daysStackLayout.First() as DayView).CustomHeight;

            if (e.ScrollY <= dayHeight)
            {
                LoadItemsTop();
                await ScrollToAsync(0, e.ScrollY + dayHeight, false);
            }
            else if (e.ScrollY + Height >= _daysStackLayout.Height - dayHeight)
            {
                var oldItem = _daysStackLayout.FirstOrDefault(x => (x as DayView).CheckPosition(ScrollY));
                LoadItemsBottom();
                await ScrollToAsync(oldItem as Element, ScrollToPosition.End, false);
            }
        }

        /// <summary>
        /// Each new end day goes to the command as a one-element array, so only that day's events
        /// are requested.
        /// </summary>
        private void LoadItemsTop()
        {
            var firstDay = (_daysStackLayout.First() as DayView).Date.AddDays(-1);
            _daysStackLayout.Children.Insert(0, new DayView(firstDay));
            LoadEventsCommand?.Execute(new DateTime[1] { firstDay });
        }
        private void LoadItemsBottom()
        {
            var lastDay = (_daysStackLayout.Last() as DayView).Date.AddDays(1);
            _daysStackLayout.Children.Add(new DayView(lastDay));
            LoadEventsCommand?.Execute(new DateTime[1] { lastDay });

        }

        private void RemoveDragNDropEffect()
        {
            foreach (var item in _dragNDropContent.Children)
            {
                if (item is DragNDropView dnd)
                {
                    dnd.RemoveTempDnDView();
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the work is marshalled to the main thread. The null check
        /// drops ticks queued before Dispose. The line is then handed to whichever loaded day
        /// matches its date, moving it at midnight.
        /// </summary>
        private void OnMinuteChanged(object sender, System.Timers.ElapsedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_timer == null)
                    return;
                if (_calibrateTimer)
                {
                    _timer.Stop();
                    _timer.Elapsed -= OnMinuteChanged;
                    _timer = new System.Timers.Timer(60 * 1000);
                    _timer.Elapsed += OnMinuteChanged;
                    _timer.Start();
                    _calibrateTimer = false;
                }
                TimeLine.UpdateDate(DateTime.Now);
                (_daysStackLayout.FirstOrDefault(x => x is DayView dv && dv.CheckDay(TimeLine.Date)) as DayView).SetTimeLine(TimeLine);
            });
        }

        /// <summary>
        /// A Reset has no OldItems, so the filter matches every drag view and all are removed;
        /// otherwise only views whose model is in OldItems are removed. Copying to a list avoids
        /// changing the children while enumerating them.
        /// </summary>
        private void Events_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (var view in _dragNDropContent.Children.OfType<DragNDropView>().Where(x => e.OldItems == null || e.OldItems.Contains(x.EventModel)).ToList())
                {
                    view.RemoveTempDnDView();
                    _dragNDropContent.Children.Remove(view);
                }
            }
            if (e.NewItems != null)
            {
                AssignEvents(e.NewItems);
            }
        }

        public ObservableCollection<BaseDragNDropModel> Events
        {
            get => (ObservableCollection<BaseDragNDropModel>)GetValue(EventsProperty);
            set { SetValue(EventsProperty, value); }
        }

        /// <summary>
        /// Non-model items are skipped. Views are grouped by the calendar date of their start, and
        /// each group goes to that day's view before all of them join the overlay.
        /// </summary>
        private void AssignEvents(IList events)
        {
            var items = new List<DragNDropView>();
            foreach (var oitem in events)
            {
                if (oitem is BaseDragNDropModel item)
                    items.Add(new DragNDropView(RootContainer, this, _dragNDropContent, item));
            }

            foreach (var item in items.GroupBy(x => new DateTime(x.EventModel.StartDate.Year, x.EventModel.StartDate.Month, x.EventModel.StartDate.Day)))
            {
                var target = _daysStackLayout.Children.FirstOrDefault(x => (x as DayView).CheckDay(item.Key)) as DayView;
                target.SetEvents(item.ToList());
            }
            items.ForEach(_dragNDropContent.Children.Add);
        }

        public ICommand LoadEventsCommand
        {
            get => (ICommand)GetValue(LoadEventsCommandProperty);
            set { SetValue(LoadEventsCommandProperty, value); }
        }

        /// <summary>
        /// Overlay items are in content coordinates and tempView is in viewport coordinates, so
        /// ScrollY is added to tempView's Y. Only visible items other than origin are tested, and
        /// the first overlap returns true.
        /// </summary>
        public bool IsIntersectsWith(View tempView, View origin)
        {
            foreach (var item in _dragNDropContent.GetVisibleItems(ScrollY, Height).
                Where(x => x != origin).
                ToList())
            {
                var rect1 = new Rect(item.X, item.Y + item.TranslationY, item.Width, item.Height);
                var rect2 = new Rect(tempView.X, tempView.Y + tempView.TranslationY + ScrollY, tempView.Width, tempView.Height);

                if (rect1.IntersectsWith(rect2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Nulling the timer makes any tick already queued on the main thread return early.
        /// </summary>
        public void Dispose()
        {
            _timer.Stop();
            _timer.Elapsed -= OnMinuteChanged;
            _timer = null;
            if (Events != null)
                Events.CollectionChanged -= Events_CollectionChanged;
        }
    }
}
