/*
 * Fills an absolute layout with an InfiniteScrollView and passes its own Events and
 * LoadEventsCommand to it through bindings. Both properties are TwoWay, so a value the scroll view
 * writes back reaches this control's own bindings.
 */
namespace UI.Components.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using UI.Components.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

public class ScheduleTimeCalendar : AbsoluteLayout
{
    public ScheduleTimeCalendar()
    {
        // The scroll view receives this control as its owner.
        ItemsScrollView = new InfiniteScrollView(this);

        SetLayoutFlags(ItemsScrollView, AbsoluteLayoutFlags.All);
        // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) are proportions, so the scroll
        // view always covers the whole layout.
        SetLayoutBounds(ItemsScrollView, new Microsoft.Maui.Graphics.Rect(0, 0, 1, 1));
        Children.Add(ItemsScrollView);

        // The paths are string literals, so renaming Events or LoadEventsCommand would break these
        // bindings without a compile error.
        ItemsScrollView.SetBinding(InfiniteScrollView.EventsProperty, new Binding
        {
            Source = this,
            Path = "Events",
        });

        ItemsScrollView.SetBinding(InfiniteScrollView.LoadEventsCommandProperty, new Binding
        {
            Source = this,
            Path = "LoadEventsCommand",
        });
    }

    public InfiniteScrollView ItemsScrollView { get; }

    public ObservableCollection<BaseDragNDropModel> Events
    {
        get { return(ObservableCollection<BaseDragNDropModel>) GetValue(EventsProperty); }
        set { SetValue(EventsProperty, value); }
    }

    public ICommand LoadEventsCommand
    {
        get { return(ICommand) GetValue(LoadEventsCommandProperty); }
        set { SetValue(LoadEventsCommandProperty, value); }
    }

    public static readonly BindableProperty EventsProperty = BindableProperty.Create(nameof(Events), typeof(ObservableCollection<BaseDragNDropModel>), typeof(ScheduleTimeCalendar), null, BindingMode.TwoWay);
    public static readonly BindableProperty LoadEventsCommandProperty = BindableProperty.Create(nameof(LoadEventsCommand), typeof(ICommand),
            typeof(ScheduleTimeCalendar), null, BindingMode.TwoWay);
}
