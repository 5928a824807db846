// Stand-in for the OneSignalSDK.DotNet package (push notifications): OneSignal.User and its push
// subscription. Nothing is sent anywhere, so the calls do nothing.
namespace OneSignalSDK.DotNet.Core.User;

public class UserManager
{
    public PushSubscription PushSubscription { get; } = new PushSubscription();

    public void AddTag(string key, string value)
    {
    }
}

public class PushSubscription
{
    public void OptIn()
    {
    }

    public void OptOut()
    {
    }
}
