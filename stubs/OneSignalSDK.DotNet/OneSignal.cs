// Stand-in for the OneSignalSDK.DotNet package (push notifications): the static OneSignal entry
// point. Nothing is sent anywhere. The host hooks are on OneSignal.Notifications.
using OneSignalSDK.DotNet.Core.Location;
using OneSignalSDK.DotNet.Core.Notifications;
using OneSignalSDK.DotNet.Core.User;

namespace OneSignalSDK.DotNet;

public static class OneSignal
{
    public static NotificationsManager Notifications { get; } = new NotificationsManager();

    public static UserManager User { get; } = new UserManager();

    public static LocationManager Location { get; } = new LocationManager();

    public static void Initialize(string appId)
    {
    }

    public static void Login(string externalId, string jwtBearerToken)
    {
    }

    public static void Logout()
    {
    }
}
