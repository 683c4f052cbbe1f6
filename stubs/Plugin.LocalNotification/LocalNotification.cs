// Stand-in for the Plugin.LocalNotification package: notifications shown on StandIn.Phone, kept in a list, and tapped by the person through LocalNotificationCenter.Tap.
using Plugin.LocalNotification.EventArgs;
using StandIn;

namespace Plugin.LocalNotification
{
    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new();
    }

    public interface INotificationService
    {
        event NotificationActionTappedEventHandler NotificationActionTapped;
        Task<bool> AreNotificationsEnabled();
        Task<bool> RequestNotificationPermission();
        Task<bool> Show(NotificationRequest request);
        void ClearAll();
    }

    public static class LocalNotificationCenter
    {
        const string Permission = "Notifications";
        static readonly PhoneNotifications Service = new();

        public static INotificationService Current => Service;
        public static List<NotificationRequest> Shown { get; } = new();

        /// <summary>
        /// Not in the plugin: stands in for the person tapping a shown notification, removes it and
        /// raises NotificationActionTapped; false if the id is not shown.
        /// </summary>
        public static bool Tap(int notificationId)
        {
            NotificationRequest request;
            lock (Shown)
            {
                request = Shown.FirstOrDefault(r => r.NotificationId == notificationId);
                if (request == null) return false;
                Shown.Remove(request);
            }
            Service.Tapped(new NotificationActionEventArgs { Request = request });
            return true;
        }

        sealed class PhoneNotifications : INotificationService
        {
            public event NotificationActionTappedEventHandler NotificationActionTapped;

            public void Tapped(NotificationActionEventArgs e) => NotificationActionTapped?.Invoke(e);

            public Task<bool> AreNotificationsEnabled() =>
                Task.FromResult(Phone.CheckPermission(Permission) == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted);

            public Task<bool> RequestNotificationPermission() =>
                Task.FromResult(Phone.RequestPermission(Permission) == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted);

            /// <summary>
            /// Schedule.NotifyTime is ignored: the notification shows at once, where the plugin
            /// waits until that time.
            /// </summary>
            public async Task<bool> Show(NotificationRequest request)
            {
                if (!await AreNotificationsEnabled()) return false;
                lock (Shown)
                {
                    Shown.RemoveAll(r => r.NotificationId == request.NotificationId);
                    Shown.Add(request);
                }
                Phone.Show($"Notification #{request.NotificationId}: {request.Title} - {request.Description}");
                return true;
            }

            public void ClearAll()
            {
                lock (Shown) Shown.Clear();
                Phone.Show("Notifications cleared");
            }
        }
    }
}

namespace Plugin.LocalNotification.EventArgs
{
    public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

    public class NotificationActionEventArgs : System.EventArgs
    {
        public NotificationRequest Request { get; set; }
    }
}
