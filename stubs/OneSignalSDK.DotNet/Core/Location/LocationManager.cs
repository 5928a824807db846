// Stand-in for the OneSignalSDK.DotNet package (push notifications): OneSignal.Location.
// Nothing is shared; the flag is only kept.
namespace OneSignalSDK.DotNet.Core.Location;

public class LocationManager
{
    public bool IsShared { get; set; }
}
