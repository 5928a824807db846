// Stand-in for the Microsoft.AppCenter.Analytics package (usage events): Analytics.TrackEvent,
// kept in the Microsoft.AppCenter stand-in assembly. Nothing is sent anywhere, so the call does
// nothing.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
    public static void TrackEvent(string name, IDictionary<string, string> properties = null)
    {
    }
}
