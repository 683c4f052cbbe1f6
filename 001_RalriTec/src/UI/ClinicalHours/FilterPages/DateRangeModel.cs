namespace RalriTec.UI.ClinicalHours.FilterPages;

public class DateRangeModel
{
    private Dictionary<DateRageType, string> GetDiplyName => new()
    {
        { DateRageType.LastSevenDays,    "Last 7 Days"    },
        { DateRageType.LastFourWeeks,    "Last 4 Weeks"   },
        { DateRageType.LastTwelveWeeks,  "Last 12 Weeks"  },
        { DateRageType.CurrentMonth,     "Current Month"  },
        { DateRageType.PreviousMonth,    "Previous Month" },
        { DateRageType.Custom,           "Custom"         }
    };

    private Dictionary<DateRageType, (DateTime fromDate, DateTime toDate)> GetDateVaules
    {
        get
        {
            Dictionary<DateRageType, (DateTime fromDate, DateTime toDate)> planMapping = new()
            {
                { DateRageType.LastSevenDays,    (DateTime.Now.Subtract(TimeSpan.FromDays(7)), DateTime.Now) },
                { DateRageType.LastFourWeeks,    (DateTime.Now.Subtract(TimeSpan.FromDays(28)), DateTime.Now) },
                { DateRageType.LastTwelveWeeks,  (DateTime.Now.Subtract(TimeSpan.FromDays(84)), DateTime.Now) }
            };

            // Get the first day of the current month
            var firstDayCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

            // Get the last day of the current month, handling varying month lengths
            DateTime lastDayCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));


            planMapping.Add(DateRageType.CurrentMonth, (firstDayCurrentMonth, lastDayCurrentMonth));


            // Get the first day of the previous month
            var firstDayLastMonth = firstDayCurrentMonth.AddMonths(-1);

            // Get the last day of the previous month
            DateTime lastDayLastMonth = firstDayCurrentMonth.AddDays(-1);


            planMapping.Add(DateRageType.PreviousMonth, (firstDayLastMonth, lastDayLastMonth));

            return planMapping;

        }
    }

    public DateRangeModel(DateRageType dateRangeType, DateTime fromDate = default, DateTime toDate = default)
    {
        if (dateRangeType == DateRageType.Custom)
        {
            FromDate = fromDate;
            ToDate = toDate;
        }
        else
        {
            FromDate = GetDateVaules[dateRangeType].fromDate;
            ToDate = GetDateVaules[dateRangeType].toDate;
        }
        DateRangeType = dateRangeType;
    }

    public DateRageType DateRangeType { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public string DisplayName => GetDiplyName[DateRangeType];

}
