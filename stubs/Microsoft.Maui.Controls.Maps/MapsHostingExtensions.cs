// Stand-in for the Microsoft.Maui.Controls.Maps package (maps): UseMauiMaps at app start-up.
// The stand-in map needs no platform set-up, so this only returns the builder.
namespace Microsoft.Maui.Controls.Hosting;

public static class MapsHostingExtensions
{
    public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder)
    {
        return builder;
    }
}
