/*
 * Draws one calendar day as a 24-row grid, 60 units per row, with hour labels in a narrow left
 * column and horizontal rules across the event area. It also tracks the event views and the
 * current-time line placed over it. Those items are positioned in the coordinates of the grid's Y
 * rather than inside the grid: each goes at Y plus hours times CustomHeight/24 plus minutes.
 * CustomHeight is known only after layout. SetEvents and SetTimeLine therefore place items at once
 * only when size and Y are already known, and OnSizeAllocated repositions everything stored.
 */
using Microsoft.Maui.Controls.Shapes;

namespace UI.Components.Controls
{
    public class DayView : Grid
    {
        public DayView(DateTime date)
        {
            Date = date;
            ColumnSpacing = 0;
            RowSpacing = 0;
            BackgroundColor = Color.FromArgb("#003366");
            ColumnDefinitions = GetColumnDefinitions();
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{ Height = 60 }
            };

            // Together with the first row this gives 24 rows of 60, a nominal 1440-unit day at one
            // unit per minute.
            for (int i = 0; i < 23; i++)
            {
                RowDefinitions.Add(new RowDefinition { Height = 60 });
            }

            // Darker backdrop behind the label and gap columns, spanning every row; it is added
            // first so the children added later draw over it.
            var cont = new ContentView
            {
                BackgroundColor = Color.FromArgb("#004081"),
            };

            Children.Add(cont);

            Grid.SetColumn(cont, 0);
            Grid.SetColumnSpan(cont, 2);
            Grid.SetRowSpan(cont, RowDefinitions.Count);


            // Vertical rule pinned to the right edge of the 10-wide gap column, separating the
            // hour labels from the events.
            var separatorLine = new BoxView
            {
                Color = Color.FromArgb("#004D9B"),
                WidthRequest = 1,
                HorizontalOptions = LayoutOptions.End
            };

            Children.Add(separatorLine);

            Grid.SetColumn(separatorLine, 1);
            Grid.SetRowSpan(separatorLine, RowDefinitions.Count);


            for (int i = 0; i < 24; i++)
            {
                // The negative top margin lifts each label 8 units so its text straddles the rule
                // at the top of the same row; GetHourColor highlights rows 0 and 12.
                var hourLabel = new Label
                {
                    Style = ResourcesProvider.Get<Style>("Caption"),
                    TextColor = GetHourColor(i),
                    Text = GetHourText(i),
                    Margin = new Thickness(10, -8, 4, 0),
                    HorizontalOptions = LayoutOptions.End
                };

                Children.Add(hourLabel);

                Grid.SetColumn(hourLabel, 0);
                Grid.SetRow(hourLabel, i);


                // Rule at the top of row i, across the gap and event columns, marking the hour
                // boundary.
                var splitter = new BoxView
                {
                    Color = Color.FromArgb("#004D9B"),
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.Start
                };

                Children.Add(splitter);

                Grid.SetColumn(splitter, 1);
                Grid.SetColumnSpan(splitter, 2);
                Grid.SetRow(splitter, i);
            }
        }

        /// <summary>
        /// Rendered height from the last layout pass; it is zero until OnSizeAllocated runs, and
        /// while it is zero nothing is positioned.
        /// </summary>
        public double CustomHeight { get; set; }
        public bool HasBeenLoaded => IsLoaded;
        public DateTime Date { get; }
        /// <summary>
        /// Null until AddEvent first runs.
        /// </summary>
        public List<DragNDropView> Events { get; private set; }
        public TimeNowLine TimeLine { get; private set; }

        public void SetEvents(List<DragNDropView> events)
        {
            // AddEvent skips views already stored, so repeated calls keep one entry per view.
            events.ForEach(AddEvent);
            // Without a height and a positive Y, OnSizeAllocated positions these later. Example: Y
            // 100, CustomHeight 1440 and a start of 9:30 give 100 + 9*60 + 30 = 670.
            if (CustomHeight > 0 && Y > 0)
            {
                events.ForEach(ev => ev.SetPosition(Y + ev.EventModel.StartDate.Hour * (CustomHeight / 24) + ev.EventModel.StartDate.Minute));
            }
        }

        public void SetTimeLine(TimeNowLine timeLine)
        {
            if (CustomHeight > 0 && Y > 0 && timeLine != null)
            {
                var dateTime = timeLine.Date;
                var pixelPosition = dateTime.Hour * (CustomHeight / 24) + dateTime.Minute;
                timeLine?.SetPosition(Y + pixelPosition);
            }

            // Stored even when it could not be positioned yet, so OnSizeAllocated can place it.
            TimeLine = timeLine;
        }

        /// <summary>
        /// Columns are an auto-width label column, a 10-unit gap that carries the separator, and a
        /// star column for events.
        /// </summary>
        public static ColumnDefinitionCollection GetColumnDefinitions()
        {
            return new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = 10 },
                new ColumnDefinition { Width = GridLength.Star },
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (height > 0)
            {
                // Cached for SetEvents, SetTimeLine and CheckPosition.
                CustomHeight = height;

                // Items are placed relative to the grid's Y, so they are moved only once Y is
                // positive.
                if (Y > 0)
                {
                    if (Events != null && Events.Any())
                    {
                        foreach (var ev in Events)
                        {
                            var dateTime = ev.EventModel.StartDate;
                            var pixelPosition = dateTime.Hour * (CustomHeight / 24) + dateTime.Minute;
                            ev?.SetPosition(Y + pixelPosition);
                        }
                    }

                    if (TimeLine != null)
                    {
                        var dateTime = TimeLine.Date;
                        var pixelPosition = dateTime.Hour * (CustomHeight / 24) + dateTime.Minute;
                        TimeLine?.SetPosition(Y + pixelPosition);
                    }
                }
            }
        }

        public bool CheckDay(DateTime date)
        {
            // Compares the calendar date only; the time of day is ignored.
            return Date.Day == date.Day && Date.Month == date.Month && Date.Year == date.Year;
        }
        

        /// <summary>
        /// y is relative to the grid top at a fixed 60 units per hour, independent of CustomHeight;
        /// a y of 150 gives 02:30 on Date. A y of 1440 or more yields hour 24, which the DateTime
        /// constructor rejects.
        /// </summary>
        public DateTime PositionToDate(double y)
        {
            int hours = (int)(y / 60);
            int minutes = (int)(y - hours * 60);
            return new DateTime(Date.Year, Date.Month, Date.Day, hours, minutes, 0);
        }

        public int GetDurationBasedOnHeight(double height)
        {
            // One unit of height counts as one minute, truncated, so 45.7 gives 45.
            return (int)(height / 1);
        }

        public void AddEvent(DragNDropView dragNDropView)
        {
            if (Events == null)
            {
                Events = new List<DragNDropView>();
            }
            if (!Events.Contains(dragNDropView))
            {
                Events.Add(dragNDropView);
            }
        }

        public void RemoveEvent(DragNDropView dragNDropView)
        {
            // Does nothing when the list is missing or does not hold the view.
            if (Events != null && Events.Any() && Events.Contains(dragNDropView))
            {
                Events.Remove(dragNDropView);
            }
        }

        public bool CheckPosition(double y)
        {
            // Inclusive range from Y to Y plus CustomHeight, in the same coordinates as Y; before
            // layout CustomHeight is zero, so only a y equal to Y matches.
            return Y <= y && Y + CustomHeight >= y;
        }

        private Color GetHourColor(int number)
        {
            return number is 0 or 12 ? Colors.White : Color.FromArgb("#D7D7D7");
        }

        private string GetHourText(int number)
        {
            // Row 0 shows the date, such as Mar 05 under an English culture, in place of a
            // midnight label; the other rows map to 12-hour labels.
            return number switch
            {
                0 => Date.ToString("MMM dd"),
                1 => "1 am",
                2 => "2 am",
                3 => "3 am",
                4 => "4 am",
                5 => "5 am",
                6 => "6 am",
                7 => "7 am",
                8 => "8 am",
                9 => "9 am",
                10 => "10 am",
                11 => "11 am",
                12 => "12 pm",
                13 => "1 pm",
                14 => "2 pm",
                15 => "3 pm",
                16 => "4 pm",
                17 => "5 pm",
                18 => "6 pm",
                19 => "7 pm",
                20 => "8 pm",
                21 => "9 pm",
                22 => "10 pm",
                23 => "11 pm",
                24 => "0 pm",
                _ => "-:-"
            };
        }
    }
}
