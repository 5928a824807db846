// Stand-in for the Mopups package (app start-up): ConfigureMopups. The stand-in popup stack
// needs no platform set-up, so this only returns the builder.
namespace Mopups.Hosting;

public static class MopupsHostingExtensions
{
    public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder)
    {
        return builder;
    }
}
