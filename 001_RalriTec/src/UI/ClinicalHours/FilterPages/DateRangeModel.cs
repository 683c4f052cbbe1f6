/*
 * Pairs a date range type with a display label and a from/to date span. For every type except
 * Custom, the span is worked out from DateTime.Now when the model is built. Custom keeps the dates
 * passed in. Both lookup dictionaries are rebuilt on every access.
 */
namespace RalriTec.UI.ClinicalHours.FilterPages;

public class DateRangeModel
{
    /// <summary>
    /// An expression-bodied property, so each read allocates a fresh dictionary.
    /// </summary>
    private Dictionary<DateRangeType, string> GetDisplayName => new()
    {
        { DateRangeType.LastSevenDays,    "Last 7 Days"    },
        { DateRangeType.LastFourWeeks,    "Last 4 Weeks"   },
        { DateRangeType.LastTwelveWeeks,  "Last 12 Weeks"  },
        { DateRangeType.CurrentMonth,     "Current Month"  },
        { DateRangeType.PreviousMonth,    "Previous Month" },
        { DateRangeType.Custom,           "Custom"         }
    };

    private Dictionary<DateRangeType, (DateTime fromDate, DateTime toDate)> GetDateValues
    {
        get
        {
            // Rolling ranges end at the current moment and keep the time of day: at 10:00 on 15
            // March, LastSevenDays runs from 8 March 10:00 to 15 March 10:00.
            Dictionary<DateRangeType, (DateTime fromDate, DateTime toDate)> dateRanges = new()
            {
                { DateRangeType.LastSevenDays,    (DateTime.Now.Subtract(TimeSpan.FromDays(7)), DateTime.Now) },
                { DateRangeType.LastFourWeeks,    (DateTime.Now.Subtract(TimeSpan.FromDays(28)), DateTime.Now) },
                { DateRangeType.LastTwelveWeeks,  (DateTime.Now.Subtract(TimeSpan.FromDays(84)), DateTime.Now) }
            };

            // Get the first day of the current month
            var firstDayCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            // Get the last day of the current month, handling varying month lengths
            DateTime lastDayCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));


            // Both ends fall at midnight, so in March the range is 1 March 00:00 to 31 March
            // 00:00.
            dateRanges.Add(DateRangeType.CurrentMonth, (firstDayCurrentMonth, lastDayCurrentMonth));


            // Get the first day of the previous month
            var firstDayLastMonth = firstDayCurrentMonth.AddMonths(-1);

            // Get the last day of the previous month
            DateTime lastDayLastMonth = firstDayCurrentMonth.AddDays(-1);


            // Stepping back from the first of the current month gives the right month length: in
            // March this yields 1 February to the last day of February, 28 or 29.
            dateRanges.Add(DateRangeType.PreviousMonth, (firstDayLastMonth, lastDayLastMonth));

            return dateRanges;

        }
    }

    public DateRangeModel(DateRangeType dateRangeType, DateTime fromDate = default, DateTime toDate = default)
    {
        // Custom dates are taken as given; an omitted argument becomes default(DateTime).
        if (dateRangeType == DateRangeType.Custom)
        {
            FromDate = fromDate;
            ToDate = toDate;
        }
        else
        {
            // Each index reads GetDateValues again, so the dictionary and DateTime.Now are
            // evaluated separately for the from date and the to date.
            FromDate = GetDateValues[dateRangeType].fromDate;
            ToDate = GetDateValues[dateRangeType].toDate;
        }
        DateRangeType = dateRangeType;
    }

    /// <summary>
    /// Setting this later does not recompute FromDate or ToDate.
    /// </summary>
    public DateRangeType DateRangeType { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public string DisplayName => GetDisplayName[DateRangeType];

}
