/*
 * On Android, a carousel flips between positions 0 and 1 every 2.5 seconds while the page is
 * shown, and any position change restarts that countdown. Other platforms hide the indicator and
 * never start the timer.
 */
using RalriTec.Common.UI.Abstract;
using System.Timers;

namespace RalriTec.UI.LocationPermissions;

public partial class LocationPermissionsPage : BasePageWithResult<LocationPermissionsPageViewModel, PermissionStatus, bool>
{
    readonly System.Timers.Timer _timer = new(2500);

    public LocationPermissionsPage(PermissionStatus permissionStatus) : base(permissionStatus)
    {
        InitializeComponent();

        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            Carousel.IndicatorView = Indicator;

            _timer.Elapsed += TimerOnElapsed;
        }
        else
        {
            Indicator.IsVisible = false;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            _timer.Stop();
            _timer.Start();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _timer.Stop();
    }

    /// <summary>
    /// Elapsed runs off the main thread, so the change is sent to the main thread. From position 0
    /// it goes to 1, and from any other position back to 0.
    /// </summary>
    void TimerOnElapsed(object sender, ElapsedEventArgs e) =>
        MainThread.InvokeOnMainThreadAsync(new Action(() => Carousel.Position = Carousel.Position == 0 ? 1 : 0));

    void PermissionsCarouselView_OnPositionChanged(object sender, PositionChangedEventArgs e)
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            // Stop then Start resets the 2500 ms interval, so a user swipe delays the next
            // automatic flip.
            _timer.Stop();
            _timer.Start();
        }
    }
}
