// Stand-in for the Syncfusion.Maui controls the project names: calendar, expander, list view (no drawing, values only).
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Calendar
{
    public enum CalendarIcon { Dot }

    public class CalendarIconDetails
    {
        public CalendarIcon Icon { get; set; }
        public Brush Fill { get; set; }
    }

    public class CalendarMonthView
    {
        /// <summary>
        /// Nothing here calls this predicate, whereas SfCalendar calls it for each date it shows.
        /// </summary>
        public Func<DateTime, CalendarIconDetails> SpecialDayPredicate { get; set; }
        public List<DayOfWeek> WeekendDays { get; set; } = new();
    }

    public class SfCalendar : View
    {
        public CalendarMonthView MonthView { get; set; } = new();
    }
}

namespace Syncfusion.Maui.Expander
{
    public enum ExpanderIconPosition { Start, End, None }

    public class SfExpander : View
    {
        private View _header, _content;

        public View Header
        {
            get => _header;
            set => SetChild(ref _header, value);
        }

        public View Content
        {
            get => _content;
            set => SetChild(ref _content, value);
        }

        public ExpanderIconPosition HeaderIconPosition { get; set; } = ExpanderIconPosition.End;

        private void SetChild(ref View field, View value)
        {
            if (field != null) field.Parent = null;
            field = value;
            if (value != null) value.Parent = this;
        }
    }
}

namespace Syncfusion.Maui.ListView
{
    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; } = new List<object>();
        public IList<object> RemovedItems { get; set; } = new List<object>();
    }

    public class SfListView : View
    {
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        /// <summary>
        /// Never raised in this stub; SfListView raises it when the user selects items.
        /// </summary>
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
    }
}
