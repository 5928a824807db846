// Stand-in for the Microsoft.Maui.Controls.Maps package (maps): Pin, a marker on a Map.
//
// Host hook (the only member beyond what the app calls):
// - SendMarkerClick(): the user taps this pin; raises MarkerClicked and returns whether a
//   handler asked to hide the pin's info window (PinClickedEventArgs.HideInfoWindow).
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Controls.Maps;

public class Pin
{
    public event EventHandler<PinClickedEventArgs> MarkerClicked;

    public Location Location { get; set; }

    public string Label { get; set; }

    /// <summary>Host hook: the user taps this pin.</summary>
    public bool SendMarkerClick()
    {
        var args = new PinClickedEventArgs();
        MarkerClicked?.Invoke(this, args);
        return args.HideInfoWindow;
    }
}

public class PinClickedEventArgs : EventArgs
{
    public bool HideInfoWindow { get; set; }
}
