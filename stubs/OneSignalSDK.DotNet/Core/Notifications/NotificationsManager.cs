// Stand-in for the OneSignalSDK.DotNet package (push notifications): OneSignal.Notifications.
//
// Host hooks (the only members beyond what the app calls):
// - PermissionPrompt: the device's permission question, answered by the host's user: true
//   allows, false denies; unset, it answers false. RequestPermissionAsync asks it while
//   permission is not granted (after a refusal only with fallbackToSettings, which stands for
//   the user changing it in the system settings). PermissionNative() reports NotDetermined
//   until the first answer, then Authorized or Denied.
// - RaiseClicked(additionalData): the user taps a notification that carries this data; raises
//   Clicked.
namespace OneSignalSDK.DotNet.Core.Notifications;

public class NotificationsManager
{
    private NotificationPermission _permission = NotificationPermission.NotDetermined;

    public event EventHandler<NotificationClickedEventArgs> Clicked;

    /// <summary>Host hook: answers the permission question (true = allow).</summary>
    public Func<Task<bool>> PermissionPrompt { get; set; }

    public NotificationPermission PermissionNative()
    {
        return _permission;
    }

    public async Task<bool> RequestPermissionAsync(bool fallbackToSettings)
    {
        var ask = _permission == NotificationPermission.NotDetermined
            || (_permission == NotificationPermission.Denied && fallbackToSettings);
        if (ask)
        {
            var prompt = PermissionPrompt;
            var allowed = prompt != null && await prompt();
            _permission = allowed ? NotificationPermission.Authorized : NotificationPermission.Denied;
        }

        return _permission == NotificationPermission.Authorized;
    }

    /// <summary>Host hook: the user taps a notification that carries additionalData.</summary>
    public void RaiseClicked(IDictionary<string, object> additionalData)
    {
        var notification = new Notification { AdditionalData = additionalData };
        Clicked?.Invoke(this, new NotificationClickedEventArgs { Notification = notification });
    }
}
