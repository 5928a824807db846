// Stand-in for the Microsoft.Maui.Maps package (map geometry): the region a map shows, given by
// its centre and radius.
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Maps;

public class MapSpan
{
    private MapSpan(Location center, Distance radius)
    {
        Center = center;
        Radius = radius;
    }

    public Location Center { get; }

    public Distance Radius { get; }

    public static MapSpan FromCenterAndRadius(Location center, Distance radius)
    {
        return new MapSpan(center, radius);
    }
}
