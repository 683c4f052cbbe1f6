/*
 * Builds a week calendar header as a grid. It has an auto-width hours column followed by seven
 * equal day columns, each holding a day header in row 0 and a sub header in row 1. RenderCells
 * rebuilds every cell and records the orientation. SetDaysInfo stores per-day text and rebuilds
 * right away only once an orientation is known. Size changes of any cell update HeaderHeight,
 * which raises a property change. Tapping the hours column's sub header switches every sub header.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UI.Components.Controls.Calendar;

public class CalendarHeader : Grid
{
    private readonly List<CalendarDayHeader> _headers = new();
    private readonly List<CalendarDaySubHeader> _subHeaders = new();
    /// <summary>
    /// Keys are matched by date only in RenderCells, so a key's time of day is ignored.
    /// </summary>
    private Dictionary<DateTime, string> _daysInfo = new();
    private double _headerHeight;
    /// <summary>
    /// Stays null until the first RenderCells; SetDaysInfo checks it so it never renders before an
    /// orientation is chosen.
    /// </summary>
    private bool? _isLandscape;

    public CalendarHeader()
    {
        ColumnSpacing = 1;
        RowSpacing = 1;
        RowDefinitions = GetRowDefinitions();
    }

    //Index 0 is the hours column, then the days of the week
    public IList<CalendarDayHeader> Headers => _headers;

    public IEnumerable<CalendarDaySubHeader> SubHeaders => _subHeaders;

    public double HeaderHeight
    {
        get => _headerHeight;
        private set
        {
            // Cell size events fire often; skipping equal values avoids raising the same
            // PropertyChanged repeatedly.
            if (_headerHeight == value)
            {
                return;
            }

            _headerHeight = value;
            OnPropertyChanged(nameof(HeaderHeight));
        }
    }

    public void SetDaysInfo(Dictionary<DateTime, string> daysInfo)
    {
        // A null argument becomes an empty dictionary, so every day then gets empty info text.
        _daysInfo = daysInfo ?? new Dictionary<DateTime, string>();

        if (_isLandscape.HasValue)
        {
            RenderCells(_isLandscape.Value);
        }
    }

    public void RenderCells(bool landscape)
    {
        _isLandscape = landscape;
        Children.Clear();
        _headers.Clear();
        _subHeaders.Clear();
        ColumnDefinitions = GetColumnDefinitions();

        var hoursSubHeader = new CalendarDaySubHeader(landscape);
        hoursSubHeader.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(SwitchSubHeaders) });
        AddColumn(0, new CalendarDayHeader(landscape), hoursSubHeader);

        // Week starts on Sunday because Sunday's DayOfWeek is 0; on a Wednesday (3) this steps
        // back three days.
        var firstDay = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        for (var i = 0; i < 7; i++)
        {
            var date = firstDay.AddDays(i);
            // With no matching key, FirstOrDefault yields a default pair whose Value is null,
            // which becomes an empty string.
            var info = _daysInfo.FirstOrDefault(x => x.Key.Date == date).Value ?? string.Empty;
            var subHeader = new CalendarDaySubHeader(info, date, landscape)
            {
                //In landscape the day info is shown only when expanded
                IsVisible = !landscape
            };
            // Column 0 is the hours column, so day i goes in column i + 1.
            AddColumn(i + 1, new CalendarDayHeader(date, landscape), subHeader);
        }
    }

    private void AddColumn(int column, CalendarDayHeader header, CalendarDaySubHeader subHeader)
    {
        SetColumn(header, column);
        SetRow(subHeader, 1);
        SetColumn(subHeader, column);
        header.SizeChanged += CellSizeChanged;
        subHeader.SizeChanged += CellSizeChanged;
        Children.Add(header);
        Children.Add(subHeader);
        _headers.Add(header);
        _subHeaders.Add(subHeader);
    }

    private void CellSizeChanged(object sender, EventArgs e)
    {
        //Content starts below the headers and the collapsed sub header row, expanded day info overlaps the content
        HeaderHeight = _headers.Max(x => x.Height) + RowSpacing + _subHeaders.First().Height;
    }

    private void SwitchSubHeaders()
    {
        foreach (var subHeader in _subHeaders)
        {
            subHeader.Switch();
        }
    }

    /// <summary>
    /// The hours column sizes to its content; the seven star columns split the remaining width
    /// equally.
    /// </summary>
    private static ColumnDefinitionCollection GetColumnDefinitions()
    {
        var columns = new ColumnDefinitionCollection
        {
            //Hours column
            new ColumnDefinition { Width = GridLength.Auto }
        };

        for (var i = 0; i < 7; i++)
        {
            columns.Add(new ColumnDefinition { Width = GridLength.Star });
        }

        return columns;
    }

    /// <summary>
    /// The star row takes any leftover height, leaving room for expanded day info.
    /// </summary>
    private static RowDefinitionCollection GetRowDefinitions()
    {
        return new RowDefinitionCollection
        {
            //Weekday and date
            new RowDefinition { Height = GridLength.Auto },
            //Day info
            new RowDefinition { Height = GridLength.Auto },
            //Space for the expanded day info
            new RowDefinition { Height = GridLength.Star }
        };
    }
}
