// Stand-in for the Sentry.Maui package (crash reports): UseSentry at app start-up. It runs the
// configure action and registers the options as a singleton; it never initialises the Sentry
// SDK, so no event is ever captured or sent.
using Sentry.Maui;

namespace Microsoft.Maui.Hosting;

public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
    {
        var options = new SentryMauiOptions();
        configureOptions?.Invoke(options);
        builder.Services.AddSingleton(options);
        return builder;
    }
}
