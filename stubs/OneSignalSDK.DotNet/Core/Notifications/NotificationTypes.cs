// Stand-in for the OneSignalSDK.DotNet package (push notifications): the permission states and
// the data of a tapped notification.
namespace OneSignalSDK.DotNet.Core.Notifications;

public enum NotificationPermission
{
    NotDetermined,
    Denied,
    Authorized
}

public class Notification
{
    public IDictionary<string, object> AdditionalData { get; set; }
}

public class NotificationClickedEventArgs : EventArgs
{
    public Notification Notification { get; set; }
}
