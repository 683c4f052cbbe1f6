/*
 * Backs a date picker with month navigation, month and year selectors, and a Today action.
 * DisplayDate is always the first day of the shown month. It is kept in two-way sync with
 * SelectedMonthIndex (0 for January) and SelectedYear. Each setter writes the others only when
 * SetProperty reports a change, so the mutual updates settle after one round.
 */
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.UI.Abstract;
using RalriTec.UI.ClinicalHours.FilterPages.Enums;

namespace RalriTec.UI.ClinicalHours.FilterPages;

public class ChangeDatePopupPageViewModel : BaseViewModel
{
    private const int MinimumYear = 2010;
    private CalendarViewMode _calendarViewMode;
    private DateTime _displayDate;
    private int _selectedMonthIndex;
    private int _selectedYear;
    private DateTime _selectedDate;

    public ChangeDatePopupPageViewModel()
    {
        // DisplayDate is set before YearsItemsSource is built, because the year range reads
        // DisplayDate.Year.
        SelectedDate = DateTime.Today;
        DisplayDate = GetCurrentMonthDate();

        // The count is the current year minus MinimumYear plus 2, so the list runs from
        // MinimumYear through the year after the current one.
        YearsItemsSource = Enumerable.Range(MinimumYear, DisplayDate.Year - MinimumYear + 2).ToArray();

        #region Commands initialization
        SwitchToDayViewModeCommand = new RelayCommand(() => CalendarViewMode = CalendarViewMode.DayView);
        SwitchToWeekViewModeCommand = new RelayCommand(() => CalendarViewMode = CalendarViewMode.WeekView);
        PreviousMonthCommand = new RelayCommand(() => DisplayDate = DisplayDate.AddMonths(-1));
        NextMonthCommand = new RelayCommand(() => DisplayDate = DisplayDate.AddMonths(1));
        TodayCommand = new RelayCommand(
            () =>
            {
                // Today resets both the shown month and the selected day.
                DisplayDate = GetCurrentMonthDate();
                SelectedDate = DateTime.Today;
            });
        #endregion
    }

    #region Commands
    public IRelayCommand SwitchToDayViewModeCommand { get; }
    public IRelayCommand SwitchToWeekViewModeCommand { get; }
    public IRelayCommand PreviousMonthCommand { get; }
    public IRelayCommand NextMonthCommand { get; }
    public IRelayCommand TodayCommand { get; }
    #endregion

    public DateTime DisplayDate
    {
        get => _displayDate;
        set
        {
            // SetProperty stores the new value before returning true, so the month and year
            // setters read the updated date. For example, moving to the first of March sets the
            // index to 2; the March date that setter builds equals the stored value, so the cycle
            // stops there.
            if (SetProperty(ref _displayDate, value))
            {
                SelectedMonthIndex = DisplayDate.Month - 1;
                SelectedYear = DisplayDate.Year;
            }
        }
    }
    public DateTime SelectedDate
    {
        get => _selectedDate;
        set => SetProperty(ref _selectedDate, value);
    }
    public CalendarViewMode CalendarViewMode
    {
        get => _calendarViewMode;
        set => SetProperty(ref _calendarViewMode, value);
    }
    public int SelectedMonthIndex
    {
        get => _selectedMonthIndex;
        set
        {
            if (SetProperty(ref _selectedMonthIndex, value))
            {
                // The date is rebuilt on day 1 of the chosen month, keeping the year, so a short
                // month never causes an out-of-range day.
                DisplayDate = new DateTime(DisplayDate.Year, SelectedMonthIndex + 1, 1);
            }
        }
    }
    public int[] YearsItemsSource { get; }
    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (SetProperty(ref _selectedYear, value))
            {
                // The date is rebuilt on day 1 with the new year and the current month; the
                // DisplayDate setter then finds the month index unchanged.
                DisplayDate = new DateTime(SelectedYear, DisplayDate.Month, 1);
            }
        }
    }

    private DateTime GetCurrentMonthDate()
    {
        return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    }
}
