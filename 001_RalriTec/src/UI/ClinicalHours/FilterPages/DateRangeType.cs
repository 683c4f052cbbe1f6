/*
 * Filter date range choices numbered from 0, so a default value is LastSevenDays.
 */
namespace RalriTec.UI.ClinicalHours.FilterPages;

public enum DateRangeType
{
    LastSevenDays = 0,
    LastFourWeeks = 1,
    LastTwelveWeeks = 2,
    CurrentMonth = 3,
    PreviousMonth = 4,
    Custom = 5
}
