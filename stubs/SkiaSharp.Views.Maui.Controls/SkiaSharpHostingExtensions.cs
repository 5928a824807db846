// Stand-in for the SkiaSharp.Views.Maui.Controls package (SkiaSharp drawing views): UseSkiaSharp
// at app start-up. Nothing is drawn here, so there are no renderers to register and this only
// returns the builder.
namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class SkiaSharpHostingExtensions
{
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder)
    {
        return builder;
    }
}
