/*
 * Builds the MAUI host: it installs the student configuration singletons, then registers the App,
 * Sentry reporting, bundled fonts, media, maps, SkiaSharp drawing, popups and localization, and
 * builds.
 */
using CommunityToolkit.Maui;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Sentry.Maui;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Mopups.Hosting;

namespace FenvaTix.App.Student;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The App's constructor reads both configurations, so they are set before it is built.
        FenvaTix.Base.Student.Managers.ConfigManager.Instance = new Managers.ConfigManager();
        FenvaTix.App.Base.Managers.AppConfigManager.Instance = new Managers.AppConfigManager();

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseSentry(options =>
            {
                options.Dsn = "https://00000000000000000000000000000000@o0.ingest.sentry.io/0";

                // Sentry runs this on each event before sending; returning null drops it, so only
                // Fatal-level events are sent and errors or warnings are discarded.
                options.SetBeforeSend(x =>
                {
                    if (x.Level != Sentry.SentryLevel.Fatal)
                        return null; // Don't send the event to Sentry
                    else return x; // Send the event to Sentry
                });

                // Fatal events that pass the filter carry a screenshot; failed HTTP requests are
                // not turned into events.
                options.AttachScreenshot = true;
                options.CaptureFailedRequests = false;
            })
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias pages use as FontFamily; the first must match a
                // font file bundled with the app.
                fonts.AddFont("segoeui.ttf", "SegoeUIRegular");
                fonts.AddFont("segoeuib.ttf", "SegoeUIBold");
                fonts.AddFont("segoeuii.ttf", "SegoeUIItalic");
                fonts.AddFont("segoeuiz.ttf", "SegoeUIBoldItalic");
                fonts.AddFont("seguibl.ttf", "SegoeUIBlack");
                fonts.AddFont("seguibli.ttf", "SegoeUIBlackItalic");
                fonts.AddFont("seguisb.ttf", "SegoeUISemibold");
                fonts.AddFont("seguisbi.ttf", "SegoeUISemiboldItalic");
                fonts.AddFont("fa-solid-900.ttf", "FontAwesomeSolid");
            })
            .UseMauiCommunityToolkitMediaElement()
            .UseMauiMaps()
            .UseSkiaSharp()
            .ConfigureMopups();
        // Registers localization services so string localizers resolve from the container.
        builder.Services.AddLocalization();

        return builder.Build();
    }
}
