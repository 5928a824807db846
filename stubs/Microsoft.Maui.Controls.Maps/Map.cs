// Stand-in for the Microsoft.Maui.Controls.Maps package (maps): Map, a plain view holding its
// pins and the region it shows. No map is drawn; a walker of the visual tree finds the pins in
// Map.Pins.
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Controls.Maps;

public class Map : View
{
    // Nobody taps the map itself here (only its pins), so this is never raised.
#pragma warning disable CS0067
    public event EventHandler<MapClickedEventArgs> MapClicked;
#pragma warning restore CS0067

    public IList<Pin> Pins { get; } = new List<Pin>();

    /// <summary>The region last given to MoveToRegion; null before.</summary>
    public MapSpan VisibleRegion { get; private set; }

    public void MoveToRegion(MapSpan mapSpan)
    {
        VisibleRegion = mapSpan;
    }
}

public class MapClickedEventArgs : EventArgs
{
    public MapClickedEventArgs(Location location)
    {
        Location = location;
    }

    public Location Location { get; }
}
