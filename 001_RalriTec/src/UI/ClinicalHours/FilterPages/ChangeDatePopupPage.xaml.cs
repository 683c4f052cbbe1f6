/*
 * Shows a calendar with Saturday and Sunday as weekend days, and marks the other days of today's
 * ISO week with a transparent dot.
 */
using Syncfusion.Maui.Calendar;
using System.Globalization;

namespace RalriTec.UI.ClinicalHours.FilterPages;

public partial class ChangeDatePopupPage : ContentPage
{
	public ChangeDatePopupPage()
    {
        InitializeComponent();

        BindingContext = new ChangeDatePopupPageViewModel();

        Calendar.MonthView.WeekendDays = new List<DayOfWeek>() { DayOfWeek.Saturday, DayOfWeek.Sunday };
        Calendar.MonthView.SpecialDayPredicate = SpecialDayPredicate;
    }

    private CalendarIconDetails? SpecialDayPredicate(DateTime date)
    {
        var currentWeekNumber = ISOWeek.GetWeekOfYear(DateTime.Today);



        // Both the ISO year and the ISO week number are compared, so the same week number in
        // another year is not matched.
        if (ISOWeek.GetYear(date) == ISOWeek.GetYear(DateTime.Today) && ISOWeek.GetWeekOfYear(date) == currentWeekNumber)
        {
            // Seven consecutive days always have different day-of-month numbers, so this check
            // excludes only today itself.
            if (date.Day != DateTime.Today.Day)
            {
                return new CalendarIconDetails()
                {
                    Icon = CalendarIcon.Dot,
                    // default app background color
                    Fill = Colors.Transparent
                };
            }
        }

        // Null leaves the date without a special icon.
        return null;
    }
}
