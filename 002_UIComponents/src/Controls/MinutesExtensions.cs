/*
 * Converts minute offsets into times of day and snaps minutes to a 15-minute grid.
 */
using Microsoft.Maui.ApplicationModel;

namespace UI.Components.Controls
{
    public static class MinutesExtensions
    {
        /// <summary>
        /// Wraps by one day only: 1500 gives 01:00 and -30 gives 23:30. Anything still out of range
        /// makes the constructor throw, and the date is returned unchanged.
        /// </summary>
        public static DateTime PositionToDate(this int y, DateTime date)
        {
            if (y >= 1440)
            {
                y = y - 1440;
            }
            else if (y < 0)
            {
                y = y + 1440;
            }

            int hours = y / 60;
            int minutes = y - (hours * 60);

            try
            {
                return new DateTime(date.Year, date.Month, date.Day, hours, minutes, 0);
            }
            catch (Exception)
            {
                return date;
            }
        }

        /// <summary>
        /// Returns the change to the nearest multiple of 15: 98 gives +7, and 97 gives -7.
        /// </summary>
        public static int MinutesToNearestStep(this int minutes)
        {
            int remainder = minutes % 15;

            if (remainder >= 8)
            {
                return 15 - remainder;
            }
            else
            {
                return -remainder;
            }
        }
    }
}
