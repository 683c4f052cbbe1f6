/*
 * Base model for draggable calendar items that raises property-change notifications and keeps
 * Description as a start-to-end time range derived from StartDate and DurationMinutes.
 */
using System.ComponentModel;

namespace UI.Components.Models
{
    public abstract class BaseDragNDropModel : INotifyPropertyChanged
    {
        private string? _title;
        private string? _description;
        private DateTime _startDate;
        private int _durationMinutes;

        public event PropertyChangedEventHandler? PropertyChanged;

        public BaseDragNDropModel()
        {
            // Default length of one hour, used when StartDate is set before any duration.
            _durationMinutes = 60;
        }

        public virtual string? Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public virtual string? Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public virtual DateTime StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
                // Rewrites Description through its setter, so a second change notification
                // follows. For example, 9:30 with 60 minutes gives "09:30 AM - 10:30 AM" under a
                // culture with AM/PM designators. A Description set by hand is replaced on the
                // next start or duration change.
                Description = _startDate.ToString("hh:mm tt") + " - " + _startDate.AddMinutes(DurationMinutes).ToString("hh:mm tt");
            }
        }

        public int DurationMinutes
        {
            get => _durationMinutes;
            set
            {
                _durationMinutes = value;
                OnPropertyChanged(nameof(DurationMinutes));
                // The same derivation as in StartDate, so changing the length updates the shown
                // end time.
                Description = _startDate.ToString("hh:mm tt") + " - " + _startDate.AddMinutes(DurationMinutes).ToString("hh:mm tt");
            }
        }

        public bool CheckDay(DateTime date)
        {
            return StartDate.Day == date.Day && StartDate.Month == date.Month && StartDate.Year == date.Year;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public BaseDragNDropModel Clone()
        {
            var clone = (BaseDragNDropModel)MemberwiseClone();
            // The copy is shallow; clearing the event keeps the original's subscribers from
            // hearing changes made to the clone.
            clone.PropertyChanged = null;
            return clone;
        }
    }
}
