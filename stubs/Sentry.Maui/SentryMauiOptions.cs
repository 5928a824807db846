// Stand-in for the Sentry.Maui package (crash reports): the MAUI options, on top of the real
// Sentry package's SentryOptions. They are only kept: nothing is captured or sent.
namespace Sentry.Maui;

public class SentryMauiOptions : SentryOptions
{
    public bool AttachScreenshot { get; set; }
}
