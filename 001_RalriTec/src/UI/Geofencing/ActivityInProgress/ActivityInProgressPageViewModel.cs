/*
 * Backs a page for a geofence record still in progress. Prepare keeps the caller's record and
 * delete callback, and all editing happens on a copy made by Copy. While the view is shown, a
 * one-second timer refreshes the clock and the elapsed time. Picking an activity enables Stop,
 * which stamps the exit time and saves the copy. Save stores only a changed activity, and Delete
 * hands the original record to the callback. Each path sets a bool result, which is true only
 * after a successful update.
 */
using System.Timers;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Geofence.Manager;
using RalriTec.Data.Geofence.Manager.Entity;
using RalriTec.Resources.Languages;
using RalriTec.UI.Geofencing.EditRecord;
using Timer = System.Timers.Timer;

namespace RalriTec.UI.Geofencing.ActivityInProgress
{
    public class ActivityInProgressPageViewModel : BaseViewModelWithResult<EditRecordNavigationArgs, bool>
    {
        private readonly IGeofencingManager _geofencingManager;

        /// <summary>
        /// The interval is 1000 ms, and the timer runs only between OnViewAppearing and
        /// OnViewDisappearing.
        /// </summary>
        private readonly Timer _timer = new(1000);

        private Action<GeofenceRecord>? _deleteRecordAction;

        private GeofenceRecord? _originalRecord;

        private GeofenceRecord? _record;

        public ActivityInProgressPageViewModel(IGeofencingManager geofencingManager)
        {
            _geofencingManager = geofencingManager;

            _timer.Elapsed += TimerOnElapsed;

            SaveCommand = new AsyncRelayCommand(Save);
            // Stop stays disabled until an activity is chosen, and SelectActivity re-evaluates
            // this through NotifyCanExecuteChanged.
            StopCommand = new AsyncRelayCommand(
                Stop,
                () => Record.SelectedActivity != null);
        }

        public GeofenceRecord Record
        {
            // The backing field is null until Prepare has run.
            get => _record!;
            private set => SetProperty(ref _record, value);
        }

        public DateTime Now => DateTime.Now;

        /// <summary>
        /// Reading .Value throws if EnterTime is null. For example, an entry at 09:00 read at 09:45
        /// gives 45 minutes.
        /// </summary>
        public TimeSpan Duration => Now - Record.EnterTime!.Value;

        public IAsyncRelayCommand SaveCommand { get; }

        public IAsyncRelayCommand StopCommand { get; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public IRelayCommand DeleteCommand => new RelayCommand(Delete);

        public IRelayCommand<ActivityTypeEntity> SelectActivityCommand =>
            new RelayCommand<ActivityTypeEntity>(SelectActivity);

        public override void Prepare(EditRecordNavigationArgs parameter)
        {
            _deleteRecordAction = parameter.DeleteRecordAction;
            _originalRecord = parameter.CurrentRecord;

            Record = _originalRecord.Copy();
        }

        public override void OnViewAppearing()
        {
            _timer.Start();
        }

        public override void OnViewDisappearing()
        {
            _timer.Stop();
        }

        private void TimerOnElapsed(object? sender, ElapsedEventArgs e)
        {
            // Now and Duration are computed on each read, so these notifications make bound views
            // re-read them every tick.
            OnPropertyChanged(nameof(Now));
            OnPropertyChanged(nameof(Duration));
        }

        private void SelectActivity(ActivityTypeEntity activity)
        {
            if (activity == null)
            {
                return;
            }

            Record.SelectedActivity = activity;

            StopCommand.NotifyCanExecuteChanged();
        }

        private async Task Save()
        {
            // Compares the activity ids of the original and the copy. An unchanged selection,
            // including both being null, ends with false and no update.
            if (_originalRecord!.SelectedActivity?.Id == Record.SelectedActivity?.Id)
            {
                SetResult(false);
                return;
            }

            try
            {
                NavigationService.ShowLoading();

                // A null selection is stored as id 0.
                Record.Entity.ActivityTypeId = Record.SelectedActivity?.Id ?? 0;

                await _geofencingManager.UpdateRecordAsync(Record.Entity);

                SetResult(true);

                return;
            }
            catch (Exception e)
            {
                // On failure the error is logged and shown, and no result is set.
                LogService.Log(e);

                NavigationService.ShowError(Strings.error_general);

                return;
            }
            finally
            {
                NavigationService.HideLoading();
            }
        }

        private async Task Stop()
        {
            try
            {
                NavigationService.ShowLoading();

                Record.Entity.ActivityTypeId = Record.SelectedActivity?.Id ?? 0;
                // The exit time comes from the local clock, and the adjusted exit time starts
                // equal to it.
                Record.Entity.OriginExitTime = Now;
                Record.Entity.AdjustedExitTime = Record.Entity.OriginExitTime;

                await _geofencingManager.UpdateRecordAsync(Record.Entity);

                SetResult(true);

                return;
            }
            catch (Exception e)
            {
                LogService.Log(e);

                NavigationService.ShowError(Strings.error_general);

                return;
            }
            finally
            {
                NavigationService.HideLoading();
            }
        }

        private void Delete()
        {
            SetResult(false);

            // The callback receives the original record, not the edited copy.
            _deleteRecordAction?.Invoke(_originalRecord!);
        }
    }
}
