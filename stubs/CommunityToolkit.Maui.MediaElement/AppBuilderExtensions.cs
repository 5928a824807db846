// Stand-in for the CommunityToolkit.Maui.MediaElement package (video player): the start-up call
// and the toolkit's XAML namespace. The stand-in player needs no platform set-up, so
// UseMauiCommunityToolkitMediaElement only returns the builder.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder)
    {
        return builder;
    }
}
