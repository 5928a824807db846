// Stand-in for the Microsoft.AppCenter package (analytics service): AppCenter.SetUserId.
// Nothing is sent anywhere, so the call does nothing.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    public static void SetUserId(string userId)
    {
    }
}
