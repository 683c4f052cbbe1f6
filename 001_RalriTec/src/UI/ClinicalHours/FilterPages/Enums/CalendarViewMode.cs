/*
 * Day or week calendar display, with DayView as the default zero value.
 */
namespace RalriTec.UI.ClinicalHours.FilterPages.Enums;

public enum CalendarViewMode
{
    DayView = 0,
    WeekView = 1
}
