/*
 * Provides a timeline event block that the user edits by tapping it and then dragging or resizing
 * a translucent overlay copy placed in RootContainer. A tap builds the overlay from a clone of the
 * model, with pan recognizers on its top handle, middle body and bottom handle. Pans move or
 * resize only the overlay, flag overlap through InfiniteView.IsIntersectsWith, and auto-scroll
 * near the edges. On release, the real view is moved or resized with snapped values,
 * InfiniteView.UpdateNewDate is called, and the overlay is rebuilt. Vertical sizes are in minutes:
 * SetPosition uses DurationMinutes directly as the height.
 */
using System.ComponentModel;
using UI.Components.Models;

namespace UI.Components.Controls;

public class DragNDropView : Frame
{
    /// <summary>
    /// Height the constructor starts with, before SetPosition replaces it with the event's
    /// duration.
    /// </summary>
    public const int DEFAULT_VIEW_HEIGHT_CONST = 60;
    public const int DEFAULT_LEFT_MARGIN_CONST = 60;
    private TapGestureRecognizer _enableDragNDropRecognizer;
    private PanGestureRecognizer _dragNDropRecognizer;
    private PanGestureRecognizer _resizeTopRecognizer;
    private PanGestureRecognizer _resizeBottomRecognizer;
    /// <summary>
    /// Overlay offset during a move; on Android each TotalY is added to it, on other platforms
    /// TotalY replaces it.
    /// </summary>
    private double _dragNDropY;
    /// <summary>
    /// Overlay offset during a top resize, kept the same way as _dragNDropY.
    /// </summary>
    private double _resizeY;

    /// <summary>
    /// Pixels scrolled per Running update while the overlay sits within the edge threshold.
    /// </summary>
    private int _scrollStep = 10;
    /// <summary>
    /// ScrollY when a move starts, so the drop can add the distance scrolled during the drag.
    /// </summary>
    private double _dragNDropScrollY;

    /// <summary>
    /// Starts full width (proportional width 1) at y 0 with the default height, and shows an
    /// EventView of the model with its description.
    /// </summary>
    public DragNDropView(AbsoluteLayout rootContainer, InfiniteScrollView infiniteView, AbsoluteLayout eventsContainer, BaseDragNDropModel eventModel)
    {
        RootContainer = rootContainer;
        InfiniteView = infiniteView;
        EventsContainer = eventsContainer;
        EventModel = eventModel;

        HasShadow = false;

        AbsoluteLayout.SetLayoutBounds(this, new Rect(0, 0, 1, DEFAULT_VIEW_HEIGHT_CONST));
        AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.WidthProportional);

        Padding = new Thickness(70, 0, 0, 0);
        BackgroundColor = Colors.Transparent;

        BorderColor = Colors.Transparent;

        Content = new EventView(EventModel, descriptionVisible: true);

        _enableDragNDropRecognizer = new TapGestureRecognizer();
        _enableDragNDropRecognizer.Tapped += Tapped;
        // The tap recognizer sits on the EventView content rather than the frame, and it toggles
        // the edit overlay.
        Content.GestureRecognizers.Add(_enableDragNDropRecognizer);
    }

    public BaseDragNDropModel EventModel { get; }

    public AbsoluteLayout RootContainer { get; }

    public InfiniteScrollView InfiniteView { get; }

    public AbsoluteLayout EventsContainer { get; }

    /// <summary>
    /// Overlay frame, present only while the event is being edited; it lives in RootContainer,
    /// outside the scrolled content.
    /// </summary>
    public Frame TemporaryDnDView { get; private set; }
    public BaseDragNDropModel TemporaryEventModel { get; private set; }


    /// <summary>
    /// Height comes from DurationMinutes, one unit per minute. TranslationY is reset so that an
    /// earlier drag offset is not added on top of the new y.
    /// </summary>
    public void SetPosition(double y)
    {
        AbsoluteLayout.SetLayoutBounds(this, new Rect(0, y, 1, EventModel.DurationMinutes));
        TranslationY = 0;
    }

    /// <summary>
    /// Builds the overlay once and reuses it on later calls, then places it in screen space over
    /// the real view.
    /// </summary>
    private void CreateTempDnDView()
    {
        // Dims the real view while it is being edited; RemoveTempDnDView restores full opacity.
        Opacity = .5;

        if (TemporaryDnDView == null)
        {
            // The overlay edits a clone, so EventModel stays unchanged until a drop is accepted.
            TemporaryEventModel = EventModel.Clone();

            var eventView = new EventView(TemporaryEventModel, isTempView: true);

            //top resize
            _resizeTopRecognizer = new PanGestureRecognizer();
            eventView.TempTopResizeView.GestureRecognizers.Add(_resizeTopRecognizer);
            _resizeTopRecognizer.PanUpdated += OnTopResize;

            //middle drag-n-drop
            _dragNDropRecognizer = new PanGestureRecognizer();
            _dragNDropRecognizer.PanUpdated += DragNDrop;
            eventView.TempMiddleDnDView.GestureRecognizers.Add(_dragNDropRecognizer);

            //bottom resize
            _resizeBottomRecognizer = new PanGestureRecognizer();
            eventView.TempBottomResizeView.GestureRecognizers.Add(_resizeBottomRecognizer);
            _resizeBottomRecognizer.PanUpdated += OnBottomResize;

            TemporaryDnDView = new Frame
            {
                Padding = new Thickness(70, 0, 0, 0),
                BorderColor = Colors.Transparent,
                BackgroundColor = Colors.Transparent,
                Content = eventView
            };

            RootContainer.Children.Add(TemporaryDnDView);
        }
        else
        {
            // A reused overlay drops its old drag offset, so the bounds below place it correctly.
            TemporaryDnDView.TranslationY = 0;
        }
        // Absolute flags, because these bounds are screen coordinates: scrolled top minus ScrollY.
        // For example, Y 600 with ScrollY 400 puts the overlay at 200.
        AbsoluteLayout.SetLayoutFlags(TemporaryDnDView, AbsoluteLayoutFlags.None);
        AbsoluteLayout.SetLayoutBounds(TemporaryDnDView, new Rect(X + TranslationX, Y + TranslationY - InfiniteView.ScrollY, Width, Height));
    }

    /// <summary>
    /// Detaches and unsubscribes all three pan recognizers before EventView.Release clears the
    /// handle references, because the null checks below read those handles.
    /// </summary>
    public void RemoveTempDnDView()
    {
        Opacity = 1;

        if (TemporaryDnDView != null)
        {
            if (TemporaryDnDView.Content is EventView eventView)
            {
                if (eventView.TempTopResizeView != null)
                {
                    eventView.TempTopResizeView.GestureRecognizers.Remove(_resizeTopRecognizer);
                    _resizeTopRecognizer.PanUpdated -= OnTopResize;
                    _resizeTopRecognizer = null;
                }

                if (eventView.TempMiddleDnDView != null)
                {
                    eventView.TempMiddleDnDView.GestureRecognizers.Remove(_dragNDropRecognizer);
                    _dragNDropRecognizer.PanUpdated -= DragNDrop;
                    _dragNDropRecognizer = null;
                }

                if (eventView.TempBottomResizeView != null)
                {
                    eventView.TempBottomResizeView.GestureRecognizers.Remove(_resizeBottomRecognizer);
                    _resizeBottomRecognizer.PanUpdated -= OnBottomResize;
                    _resizeBottomRecognizer = null;
                }

                eventView.Release();
            }

            RootContainer.Children.Remove(TemporaryDnDView);
            TemporaryDnDView = null;
        }
    }

    /// <summary>
    /// When no overlay exists, it first removes the overlays of every DragNDropView in
    /// EventsContainer, then creates its own; a second tap closes it.
    /// </summary>
    private void Tapped(object sender, TappedEventArgs e)
    {
        if(TemporaryDnDView == null)
        {
            EventsContainer.Children.ToList()
                .ForEach(x =>
                {  
                    if (x is DragNDropView dndView)
                    {
                        dndView.RemoveTempDnDView();
                    }
                });
               
            CreateTempDnDView();
        }
        else
        {
            RemoveTempDnDView();
        }
    }

    
    /// <summary>
    /// Move handler for the overlay's middle area. The handler is async void, so the Running branch
    /// awaits scrolling inside the gesture callback.
    /// </summary>
    private async void DragNDrop(object sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                // Records the start scroll and offset; the drop later uses the scroll difference.
                _dragNDropScrollY = InfiniteView.ScrollY;
                _dragNDropY = TemporaryDnDView.TranslationY;
                break;
            case GestureStatus.Running:

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    _dragNDropY += e.TotalY;
                }
                else
                {
                    _dragNDropY = e.TotalY;
                }

                TemporaryDnDView.TranslationY = _dragNDropY;


                // The overlay turns to the error state while it overlaps another event.
                // IsErrorState later reads that color to reject the drop.
                if (InfiniteView.IsIntersectsWith(TemporaryDnDView, this))
                {
                    (TemporaryDnDView.Content as EventView).SetErrorState();
                }
                else
                {
                    (TemporaryDnDView.Content as EventView).SetNormalState();
                }

                // Clamps the overlay inside RootContainer: with Y 100 and offset -150, the offset
                // becomes -100; with height 800, Y 700, H 60 and offset 80, it becomes 40.
                if (TemporaryDnDView.TranslationY + TemporaryDnDView.Y < 0)
                {
                    TemporaryDnDView.TranslationY = -TemporaryDnDView.Y;
                }
                else if (TemporaryDnDView.TranslationY + TemporaryDnDView.Y + TemporaryDnDView.Height > RootContainer.Height)
                {
                    TemporaryDnDView.TranslationY = RootContainer.Height - TemporaryDnDView.Y - TemporaryDnDView.Height;
                }


                // Within 30 of either edge, each update scrolls 10: upward it stops at 0 (ScrollY
                // 4 goes to 0), downward it has no limit here.
                int threshold = 30;
                if (TemporaryDnDView.TranslationY + TemporaryDnDView.Y < threshold)
                {
                    if (InfiniteView.ScrollY > 0)
                    {
                        double newScrollY = InfiniteView.ScrollY - _scrollStep;
                        await InfiniteView.ScrollToAsync(0, newScrollY >= 0 ? newScrollY : 0, false);

                        if (InfiniteView.ScrollX < 0)
                        {
                            await InfiniteView.ScrollToAsync(0, InfiniteView.ScrollY, true);
                        }
                    }
                }
                else if (TemporaryDnDView.TranslationY + TemporaryDnDView.Y + TemporaryDnDView.Height > RootContainer.Height - threshold)
                {
                    await InfiniteView.ScrollToAsync(0, InfiniteView.ScrollY + _scrollStep, false);
                }

                // Called with the overlay's height on every update.
                InfiniteView.CalculateTemporaryTime(this, TemporaryDnDView.Height);
                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                // A drop happens only if the last update left no overlap. Both branches below come
                // to adding the overlay offset minus scrollDelta.
                if (!((TemporaryDnDView.Content as EventView).IsErrorState))
                {
                    // Example: the overlay moved 100 down and the view scrolled down 30, so the
                    // delta is -30 and the real view moves 130 in content space.
                    var scrollDelta = _dragNDropScrollY - InfiniteView.ScrollY;
                    if (scrollDelta > 0)
                    {
                        this.TranslationY = this.TranslationY + (TemporaryDnDView.TranslationY - Math.Abs(scrollDelta));
                    }
                    else
                    {
                        this.TranslationY = this.TranslationY + (TemporaryDnDView.TranslationY + Math.Abs(scrollDelta));
                    }


                    // Rounds the new top and adds the correction from MinutesToNearestStep to it.
                    this.TranslationY = Math.Round(this.TranslationY) + ((int)Math.Round(this.Y + this.TranslationY)).MinutesToNearestStep();

                    InfiniteView.UpdateNewDate(this);
                }
                // The overlay is rebuilt from a fresh clone in every case, so a rejected drop
                // snaps back to the real view.
                RemoveTempDnDView();
                CreateTempDnDView();
                break;
        }
    }

    /// <summary>
    /// Top handle: moves the overlay's top while its bottom stays in place, then applies the
    /// snapped top and height to the real view.
    /// </summary>
    private void OnTopResize(object sender, PanUpdatedEventArgs e)
    {
        // One-shot: when the real view's new height has been laid out, it commits the date and
        // rebuilds the overlay, then unsubscribes.
        void HeightChanged(object s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == HeightProperty.PropertyName)
            {
                InfiniteView.UpdateNewDate(this);
                CreateTempDnDView();
                this.PropertyChanged -= HeightChanged;
            }
        }

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                // Stores the overlay's current offset as the start value for this resize.
                _resizeY = TemporaryDnDView.TranslationY;
                break;
            case GestureStatus.Running:
                var newHeight = this.Height;
                // Dragging up 20 (TotalY -20) shifts the overlay up 20 and adds 20 to the height.
                // On Android the height is based on the overlay's height, elsewhere on the real
                // view's height.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    _resizeY += e.TotalY;
                    newHeight = TemporaryDnDView.Height - e.TotalY;
                }
                else
                {
                    _resizeY = e.TotalY;
                    newHeight = this.Height - e.TotalY;
                }
  
                TemporaryDnDView.TranslationY = _resizeY;
                // One-shot handler: it runs CalculateTemporaryTime for newHeight once the
                // overlay's height changes. Each Running update registers one.
                PropertyChangedEventHandler tempHeightChanged = null;
                tempHeightChanged = (object s, PropertyChangedEventArgs args) => {
                    if (args.PropertyName == VisualElement.HeightProperty.PropertyName)
                    {
                        InfiniteView.CalculateTemporaryTime(this, newHeight);
                        TemporaryDnDView.PropertyChanged -= tempHeightChanged;
                    }
                };
                TemporaryDnDView.PropertyChanged += tempHeightChanged;

                // Keeps the overlay's base top level with the real view and sets only the height;
                // the top movement comes from TranslationY.
                AbsoluteLayout.SetLayoutBounds(TemporaryDnDView, new Rect(X + TranslationX, Y + TranslationY - InfiniteView.ScrollY, Width, newHeight));
                if (InfiniteView.IsIntersectsWith(TemporaryDnDView, this))
                {
                    (TemporaryDnDView.Content as EventView).SetErrorState();
                }
                else
                {
                    (TemporaryDnDView.Content as EventView).SetNormalState();
                }

                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                // Checks overlap once more at release, since layout may have moved the overlay
                // after the last update.
                if (InfiniteView.IsIntersectsWith(TemporaryDnDView, this))
                    (TemporaryDnDView.Content as EventView).SetErrorState();

                if (!((TemporaryDnDView.Content as EventView).IsErrorState))
                {
                    this.TranslationY = 0;

                    // Adds ScrollY back to get a content-space top: overlay Y 200, offset -20 and
                    // ScrollY 400 give 580.
                    double nY = TemporaryDnDView.Y + TemporaryDnDView.TranslationY + InfiniteView.ScrollY;
                    double nH = TemporaryDnDView.Height;

                    nY = Math.Round(nY) + ((int)Math.Round(nY)).MinutesToNearestStep();
                    nH = Math.Round(nH) + ((int)Math.Round(nH)).MinutesToNearestStep();
                    // Subscribes before setting the bounds, so the Height change from this layout
                    // triggers the commit.
                    PropertyChanged += HeightChanged;
                    AbsoluteLayout.SetLayoutBounds(this, new Rect(0, nY, 1, nH));
                }
                else
                {
                    // On overlap the real view stays unchanged and the overlay is rebuilt over it.
                    RemoveTempDnDView();
                    CreateTempDnDView();
                }
                break;
        }
    }
    /// <summary>
    /// Bottom handle: only the height changes, the top stays put. It has no Started case because no
    /// offset is tracked.
    /// </summary>
    private void OnBottomResize(object sender, PanUpdatedEventArgs e)
    {
        void HeightChanged(object s, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == HeightProperty.PropertyName)
            {
                InfiniteView.UpdateNewDate(this);
                CreateTempDnDView();
                this.PropertyChanged -= HeightChanged;
            }
        }
        switch (e.StatusType)
        {
            case GestureStatus.Running:
                double newHeight = this.Height;
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    newHeight = TemporaryDnDView.Height + e.TotalY;
                }
                else
                {
                    newHeight = this.Height + e.TotalY;
                }

                // Puts the snapped height into the clone as its duration: height 60 plus TotalY 23
                // gives 83 plus the step correction.
                TemporaryEventModel.DurationMinutes = (int)Math.Round(newHeight) + ((int)Math.Round(newHeight)).MinutesToNearestStep();
                AbsoluteLayout.SetLayoutBounds(TemporaryDnDView, new Rect(X + TranslationX, Y + TranslationY - InfiniteView.ScrollY, Width, newHeight));
                if (InfiniteView.IsIntersectsWith(TemporaryDnDView, this))
                {
                    (TemporaryDnDView.Content as EventView).SetErrorState();
                }
                else
                {
                    (TemporaryDnDView.Content as EventView).SetNormalState();
                }
                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                if (InfiniteView.IsIntersectsWith(TemporaryDnDView, this))
                    (TemporaryDnDView.Content as EventView).SetErrorState();

                if (!((TemporaryDnDView.Content as EventView).IsErrorState))
                {
                    this.TranslationY = 0;

                    double nY = TemporaryDnDView.Y + TemporaryDnDView.TranslationY + InfiniteView.ScrollY;
                    double nH = TemporaryDnDView.Height;

                    nY = Math.Round(nY) + ((int)Math.Round(nY)).MinutesToNearestStep();
                    nH = Math.Round(nH) + ((int)Math.Round(nH)).MinutesToNearestStep();
                    // Commits the new bounds the same way as a top resize.
                    PropertyChanged += HeightChanged;
                    AbsoluteLayout.SetLayoutBounds(this, new Rect(0, nY, 1, nH));
                }
                else
                {
                    RemoveTempDnDView();
                    CreateTempDnDView();
                }
                break;
        }
    }


}
