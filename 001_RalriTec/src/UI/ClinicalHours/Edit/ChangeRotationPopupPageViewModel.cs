/*
 * Shows a popup listing all rotations from the rotation manager and returns the one the user
 * picks. The constructor starts loading in the background; once the list arrives, the rotation
 * matching the given id is marked selected. Tapping a rotation makes it the only selected one and
 * closes the popup with it. Closing without a pick returns the rotation matching the starting id,
 * or null if none matches or the list has not loaded yet.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.PreBaked.Interfaces;
using RalriTec.Common.Data.Helpers;
using RalriTec.Common.UI.Popup;
using RalriTec.Data.ClinicalHours.Manager;
using RalriTec.Data.ClinicalHours.Manager.Entity;

namespace RalriTec.UI.ClinicalHours.Edit
{
    public class ChangeRotationPopupPageViewModel : BasePopupViewModel<RotationEntity>
    {
        private readonly IRotationManager _rotationManager;

        /// <summary>
        /// Id of the rotation current when the popup opened, used both to preselect it and as the
        /// result of a plain close.
        /// </summary>
        private int _rotationId;

        private RotationEntity? _selectedRotation;
        public IRelayCommand CloseCommand { get; }
        public IRelayCommand<RotationEntity> RotationSelectedCommand { get; }

        public RotationEntity? SelectedRotation
        {
            get => _selectedRotation;
            set => SetProperty(ref _selectedRotation, value);
        }
        private ObservableCollection<RotationEntity>? _rotations;
        public ObservableCollection<RotationEntity>? Rotations
        {
            get => _rotations;
            set => SetProperty(ref _rotations, value);
        }

        public ChangeRotationPopupPageViewModel(IPreBakedMopupService popupService, int rotationId) : this(popupService, rotationId, 0, 0)
        {
        }

        public ChangeRotationPopupPageViewModel(IPreBakedMopupService popupService, int rotationId, int heightRequest, int widthRequest) : base(
            popupService, heightRequest, widthRequest)
        {
            _rotationManager = ServiceHelper.GetService<IRotationManager>();
            CloseCommand = new RelayCommand(DoClose);
            RotationSelectedCommand = new RelayCommand<RotationEntity>(OnRotationSelected);
            _rotationId = rotationId;
            // Loading is not awaited, so Rotations stays null until the manager call completes.
            Task.Run(Init);
        }

        private async Task Init()
        {
            var rotations = await _rotationManager.GetRotationsEntitiesAsync();
            Rotations = new ObservableCollection<RotationEntity>(rotations);
            var rotation = GetRotation(_rotationId);
            if (rotation is not null)
            {
                rotation.IsSelected = true;
            }
        }

        private void DoClose()
        {
            // Returns the starting rotation, so closing keeps the prior choice instead of
            // reporting a change.
            var originalRotation = GetRotation(_rotationId);
            SafeCloseModal<ChangeRotationPopupPage>(originalRotation);
        }

        private void OnRotationSelected(RotationEntity entity)
        {
            // A null pick is ignored and the popup stays open.
            if (entity is null)
            {
                return;
            }
            if (Rotations is not null)
            {
                // Clearing every earlier selection first keeps at most one rotation flagged when
                // the caller gets the result.
                foreach (var rotation in Rotations.Where(r => r.IsSelected))
                {
                    rotation.IsSelected = false;
                }
            }
            entity.IsSelected = true;
            SafeCloseModal<ChangeRotationPopupPage>(entity);
        }

        private RotationEntity? GetRotation(int rotationId)
        {
            // Takes the first rotation with a matching id; gives null if the list is unloaded or
            // has no match.
            return Rotations?.FirstOrDefault(r => r.RotationId == rotationId);
        }
    }
}
