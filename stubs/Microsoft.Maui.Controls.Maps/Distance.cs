// Stand-in for the Microsoft.Maui.Maps package (map geometry): a distance on the map.
namespace Microsoft.Maui.Maps;

public readonly struct Distance
{
    private Distance(double meters)
    {
        Meters = meters;
    }

    public double Meters { get; }

    public double Kilometers => Meters / 1000;

    public static Distance FromKilometers(double kilometers)
    {
        return new Distance(kilometers * 1000);
    }
}
