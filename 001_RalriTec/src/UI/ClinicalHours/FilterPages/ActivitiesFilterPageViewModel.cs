/*
 * Lets the user edit an activity filter (QuickPass on or off, a location, and a set of checked
 * activities) and returns the resulting filter to the caller. Prepare must run first: it stores
 * the caller's filter and a working clone. InitializeAsync then loads locations and activities and
 * restores the controls from the stored filter. Property setters and the activity-checked callback
 * keep the working clone in sync so that the reset button shows only when the filter differs from
 * the default. Apply, Close and Reset each finish the page through SetResult.
 */
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.UI.ClinicalHours.FilterPages
{
    public class ActivitiesFilterPageViewModel : BaseViewModelWithResult<ActivityFilterModel, ActivityFilterModel>
    {
        private readonly ILocationManager _locationManager;
        private readonly IActivityManager _activityManager;
        private bool _isMyQuickPassOn;
        private bool _showHint;
        /// <summary>
        /// Starts as the "All" name so the picker matches a default filter before any data is
        /// loaded.
        /// </summary>
        private string _selectedLocation = ActivityFilterModel.AllLocationName;
        private bool _isResetButtonAvailable;

        private ActivityFilterModel _prevActivityFilterModel; // Keeps the previous ActivityFilterModel for the result
        private ActivityFilterModel _currentActivityFilterModel; // Keeps the current ActivityFilterModel for the result

        public ActivitiesFilterPageViewModel(ILocationManager locationManager,
            IActivityManager activityManager)
        {
            //Commands
            CloseCommand = new RelayCommand(DoClose);
            ShowHintCommand = new RelayCommand(DoShowHint);
            SelectAllCommand = new RelayCommand(DoSelectAll);
            DeselectAllCommand = new RelayCommand(DoDeselectAll);
            ApplyCommand = new RelayCommand(DoApply);
            ResetCommand = new RelayCommand(DoReset);

            _locationManager = locationManager;
            _activityManager = activityManager;

            // A default working model lets the setters write into it even if Prepare is never
            // called; Prepare replaces it with a clone of the caller's filter.
            _currentActivityFilterModel = new ActivityFilterModel();
        }

        public bool IsMyQuickPassOn
        {
            get => _isMyQuickPassOn;
            set
            {
                SetProperty(ref _isMyQuickPassOn, value);

                // Turning QuickPass off resets the location. Setting SelectedLocation to the "All"
                // name does not turn QuickPass back on, so there is no loop with the
                // SelectedLocation setter.
                if (value == false)
                {
                    // If MyQuickPass is turned OFF, then the location is reset to "All"
                    SelectedLocation = ActivityFilterModel.AllLocationName;
                    // The SelectedLocation setter only changes the displayed name, so the model's
                    // LocationId has to be reset here as well.
                    _currentActivityFilterModel.LocationId = ActivityFilterModel.AllLocationId;
                }

                _currentActivityFilterModel.IsMyQuickPass = value;
                // IsDefault is true only when QuickPass is off, LocationId is 0 and no activity
                // ids are checked; any other combination makes reset available.
                IsResetButtonAvailable = !_currentActivityFilterModel.IsDefault;
            }
        }
        public bool ShowHint
        {
            get => _showHint;
            set => SetProperty(ref _showHint, value);
        }
        public bool IsResetButtonAvailable
        {
            get => _isResetButtonAvailable;
            set => SetProperty(ref _isResetButtonAvailable, value);
        }

        #region Commands
        public IRelayCommand CloseCommand { get; }
        public IRelayCommand ShowHintCommand { get; }
        public IRelayCommand SelectAllCommand { get; }
        public IRelayCommand DeselectAllCommand { get; }
        public IRelayCommand ApplyCommand { get; }
        public IRelayCommand ResetCommand { get; }
        #endregion

        public List<string>? Locations { get; set; }
        public List<LocationEntity>? LocationsEntities { get; set; } // Keeps all locations
        public List<ActivityEntity>? Activities { get; set; }
        public string SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                SetProperty(ref _selectedLocation, value);

                // If any location is selected, except "All", then MyQuickPass should be turned on
                if (value != ActivityFilterModel.AllLocationName)
                {
                    IsMyQuickPassOn = true;
                    _currentActivityFilterModel.IsMyQuickPass = true;
                }
            }
        }

        public override async Task InitializeAsync()
        {
            // Data must load first: GetLocationName and the activity lookup in SetInitialValues
            // search LocationsEntities and Activities, and would otherwise fall back to "All" and
            // find no activities.
            await LoadData();

            // Stays null when Prepare was not called, and SetInitialValues then returns without
            // restoring anything.
            SetInitialValues(_prevActivityFilterModel);
            IsResetButtonAvailable = !_currentActivityFilterModel.IsDefault;
        }

        public override void Prepare(ActivityFilterModel parameter)
        {
            _prevActivityFilterModel = parameter; // Keeps the passed ActivityFilterModel
            // The clone has its own id list, so checking and unchecking here never changes the
            // caller's list, and Close can return the original unchanged.
            _currentActivityFilterModel = parameter.Clone(); // Keeps the current ActivityFilterModel
        }

        private void SetInitialValues(ActivityFilterModel? parameter)
        {
            if (parameter == null) return;

            // Set the last saved ActivityFilterModel, passed in the Prepare method
            IsMyQuickPassOn = parameter.IsMyQuickPass;
            SelectedLocation = GetLocationName(parameter.LocationId);

            // Saved ids that match no loaded activity are skipped.
            foreach (var activityId in parameter.CheckedActivitiesIds)
            {
                var checkedActivity = Activities?.FirstOrDefault(a => a.ActivityId == activityId);
                if (checkedActivity != null)
                {
                    checkedActivity.IsChecked = true;
                }
            }
        }

        private async Task LoadData()
        {
            IList<LocationEntity> locations = await _locationManager.GetLocationsEntitiesAsync();
            
            // "All" is placed first in both lists, so that Locations and LocationsEntities line up
            // by index and the "All" name maps to AllLocationId.
            LocationsEntities = new List<LocationEntity> { new LocationEntity(ActivityFilterModel.AllLocationId, ActivityFilterModel.AllLocationName) }; // Add "All" location to the beginning of the list
            LocationsEntities.AddRange(locations);

            Locations = new List<string>() { ActivityFilterModel.AllLocationName };
            Locations.AddRange(locations.Select(l => l.LocationName));
            // Locations and Activities are plain auto-properties, so bindings need this explicit
            // notification after the lists are replaced.
            OnPropertyChanged(nameof(Locations));

            IList<ActivityEntity> activityEntities = await _activityManager.GetActivityEntitiesAsync();
            Activities = new List<ActivityEntity>(activityEntities);
            // Each entity is given this view model's handler, which keeps the working model's
            // checked id list in sync.
            Activities.ForEach(a => a.OnActivityChecked = OnActivityChecked);
            OnPropertyChanged(nameof(Activities));
        }

        private void OnActivityChecked(int activityId, bool isChecked)
        {
            var activity = Activities?.FirstOrDefault(a => a.ActivityId == activityId);

            if (activity.IsChecked)
            {
                // The duplicate check keeps each id in the list only once, even if the callback
                // fires repeatedly for an activity that is already checked.
                if (!_currentActivityFilterModel.CheckedActivitiesIds.Any(id => activityId == id))
                {
                    _currentActivityFilterModel.CheckedActivitiesIds.Add(activity.ActivityId);
                }
            }
            else
            {
                // An unchecked activity is removed from the list
                _currentActivityFilterModel.CheckedActivitiesIds.Remove(activity.ActivityId);
            }

            // Recomputed after every check change. For example, unchecking the last checked
            // activity while QuickPass is off and the location is "All" hides the reset button.
            IsResetButtonAvailable = !_currentActivityFilterModel.IsDefault;
        }

        private void DoShowHint()
        {
            ShowHint = !ShowHint;
        }

        private void DoSelectAll()
        {
            Activities?.ForEach(a => a.IsChecked = true);
        }

        private void DoDeselectAll()
        {
            Activities?.ForEach(a => a.IsChecked = false);
        }

        private void DoApply()
        {
            // The location id comes from the displayed name. A name that is not found maps to
            // AllLocationId.
            var locationId = GetLocationId(SelectedLocation);
            // The result is rebuilt from the entities' current check state rather than from the
            // working model. If no activities were loaded, the result gets an empty list.
            var checkedActivitiesIds = Activities?.Where(a => a.IsChecked).Select(a => a.ActivityId).ToList() ?? new List<int>();
            SetResult(new ActivityFilterModel(IsMyQuickPassOn, locationId, checkedActivitiesIds));
        }

        private void DoClose()
        {
            // Return the previous passed ActivityFilterModel since it hasn't been changed yet
            SetResult(_prevActivityFilterModel);
        }

        private void DoReset()
        {
            // Reset ends the page at once with a default filter; it does not clear the on-screen
            // selections.
            SetResult(new ActivityFilterModel());
        }

        private int GetLocationId(string locationName)
        {
            // The first entity with a matching name wins. A null list or an unknown name yields 0,
            // which is the "All" id.
            return LocationsEntities?.FirstOrDefault(l => l.LocationName == locationName)?.LocationId ?? ActivityFilterModel.AllLocationId;
        }

        private string GetLocationName(int locationId)
        {
            return LocationsEntities?.FirstOrDefault(l => l.LocationId == locationId)?.LocationName ?? ActivityFilterModel.AllLocationName;
        }
    }
}
