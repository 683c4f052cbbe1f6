using System;

using CommunityToolkit.Mvvm.Input;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

using RalriTec.Common.UI.Abstract;
using RalriTec.Data.Login.Manager;

#if IOS || MACCATALYST
using CoreLocation;
#endif

using Strings = RalriTec.Resources.Languages.Strings;

namespace RalriTec.UI.LocationPermissions;

public class LocationPermissionsPageViewModel : BaseViewModelWithResult<PermissionStatus, bool>
{
    private const string FirstTimeLocationPermissionAskKey = "FIRST_TIME_LOCATION_PERMISSION_ASK";

    private readonly IAuthenticatorManager _authenticatorManager;

    private bool _shouldCheckPermissionOnAppearing;

    private PermissionStatus _permissionStatus;
    private bool _isStep2;
    private bool _isStep3;

    public int ItemPosition { get; set; }
    public CarouselItemViewModel[] CarouselItems => GetCarouselItems();

    public bool IsStep2
    {
        get => _isStep2;
        set => SetProperty(ref _isStep2, value);
    }

    public bool IsStep3
    {
        get => _isStep3;
        set => SetProperty(ref _isStep3, value);
    }

    public string Title => GetTitle();
    public string Description => GetDescription();
    public string ActionTitle => GetActionTitle();

    public PermissionStatus PermissionStatus
    {
        get => _permissionStatus;
        private set
        {
            _permissionStatus = value;
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Description));
            OnPropertyChanged(nameof(ActionTitle));
        }
    }

    public IAsyncRelayCommand ActionCommand { get; }
    public IAsyncRelayCommand Step2Command { get; }
    public IAsyncRelayCommand Step3Command { get; }
    public Command CloseCommand { get; }
    public IRelayCommand SettingsCommand { get; }

    public LocationPermissionsPageViewModel(IAuthenticatorManager authenticatorManager)
    {
        _authenticatorManager = authenticatorManager;
        ActionCommand = new AsyncRelayCommand(ActionAsync);
        Step2Command = new AsyncRelayCommand(Step2);
        Step3Command = new AsyncRelayCommand(Step3);
        CloseCommand = new Command(Close);
        SettingsCommand = new RelayCommand(AppInfo.ShowSettingsUI);
    }

    public override void Prepare(PermissionStatus parameter)
    {
        PermissionStatus = parameter;
    }

    public override void OnViewAppearing()
    {
        if (_shouldCheckPermissionOnAppearing)
        {
            _ = Task.Run(CheckPermissionAsync);
        }
    }


    private async Task CheckPermissionAsync()
    {
        PermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

        if (PermissionStatus == PermissionStatus.Granted)
        {
            SetResult(true);
            UpdateDeviceInfo(PermissionStatus.Granted);
        }
    }

    private async Task ActionAsync()
    {
        if (HasPermanentlyDeniedPermission())
        {
            _shouldCheckPermissionOnAppearing = true;
            AppInfo.ShowSettingsUI();
            return;
        }

        var permissionStatus = await RequestLocationPermissionAsync();

        if (permissionStatus == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.Android)
        {
            SetFirstTimeLocationPermissionAsk(false);
        }

        if (permissionStatus != PermissionStatus.Granted)
        {
            UpdateDeviceInfo(permissionStatus);
            SetResult(false);
            return;
        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            IsStep2 = true;
            OnPropertyChanged(nameof(Title));

            ItemPosition = 1;
            OnPropertyChanged(nameof(ItemPosition));
            return;
        }

        SetResult(permissionStatus == PermissionStatus.Granted);
        UpdateDeviceInfo(permissionStatus);
    }

    private async Task Step2()
    {
        await Permissions.RequestAsync<Permissions.LocationAlways>();

        IsStep2 = false;
        IsStep3 = true;
        OnPropertyChanged(nameof(Title));

        ItemPosition = 2;
        OnPropertyChanged(nameof(ItemPosition));
    }

    private async Task Step3()
    {
       var permissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
        SetResult(permissionStatus == PermissionStatus.Granted);
        UpdateDeviceInfo(permissionStatus);
    }

    private Task<PermissionStatus> RequestLocationPermissionAsync()
    {
        if (DeviceInfo.Platform != DevicePlatform.iOS)
        {
            return Permissions.RequestAsync<Permissions.LocationAlways>();
        }

        return Permissions.RequestAsync<Permissions.LocationWhenInUse>();
    }

    private string GetTitle()
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS && !HasPermanentlyDeniedPermission())
        {
            if (IsStep3)
            {
                return "Enable MyQuickPass (3/3)";
            }

            if (IsStep2)
            {
                return "Enable MyQuickPass (2/3)";
            }

            return "Enable MyQuickPass (1/3)";
        }

        return "Enable MyQuickPass";
    }

    private string GetDescription()
    {
        if (!HasPermanentlyDeniedPermission())
        {
            return Strings.ask_location_permissions;
        }

        return Strings.grant_permissions_in_settings;
    }

    private string GetActionTitle()
    {
        if (!HasPermanentlyDeniedPermission())
        {
            return Strings.grant_permissions;
        }

        return Strings.open_settings;
    }

    private bool HasPermanentlyDeniedPermission()
    {
        if (PermissionStatus != PermissionStatus.Denied)
        {
            return false;
        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return true;
        }

        return !IsFirstTimeLocationPermissionAsk();
    }

    private CarouselItemViewModel[] GetCarouselItems()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return [new CarouselItemViewModel(image: "permissions_guide_android_1.png",
                                              title: "Allow Using Location",
                                              subTitle: "Monitor entry and exit from clinical locations to speed up recording your clinical hours.",
                                              description: "The only data we save is your times of entry and exit for places of work defined by your department."),

                                  new CarouselItemViewModel(image: "permissions_guide_android_2.png",
                                                            title: "Allow All the Time",
                                                            subTitle: "Allow MyQuickPass to monitor your entry and exit from work locations at all times.",
                                                            description: "The only data we save is your times of entry and exit for places of work defined by your department.")];
        }

        return [new CarouselItemViewModel(image: "permissions_guide_ios.png",
                                          title: "Allow Using Location",
                                          subTitle: "Monitor entry and exit from clinical locations to speed up recording your clinical hours.",
                                          description: "The only data we save is your times of entry and exit for places of work defined by your department."),

                new CarouselItemViewModel(image: "permissions_guide_ios_2.png",
                                          title: "Always Allow",
                                          subTitle: "Allow MyQuickPass to monitor your entry and exit from work locations at all times.",
                                          description: "The only data we save is your times of entry and exit for places of work defined by your department."),

               new CarouselItemViewModel(image: "permissions_guide_wifi.png",
                                         title: "Turn On Wi-Fi",
                                         subTitle: "Make sure your Wi-Fi is turned on to ensure your clinical activities are tracked accurately.",
                                         description: "The only data we save is your times of entry and exit for places of work defined by your department.")];
    }

    private Task UpdateDeviceInfo(PermissionStatus permissionStatus) => _authenticatorManager.UpdateDeviceInfo(permissionStatus.ToString());

    private bool IsFirstTimeLocationPermissionAsk() => Preferences.Get(FirstTimeLocationPermissionAskKey, true);
    private void SetFirstTimeLocationPermissionAsk(bool value) => Preferences.Set(FirstTimeLocationPermissionAskKey, value);

    private void Close() => SetResult(false);
}
