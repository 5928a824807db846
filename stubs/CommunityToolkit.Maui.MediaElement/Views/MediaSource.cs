// Stand-in for the CommunityToolkit.Maui.MediaElement package (video player): MediaSource, the
// address of what a MediaElement plays.
namespace CommunityToolkit.Maui.Views;

public class MediaSource
{
    private MediaSource(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }

    /// <summary>A web address or a file path; null or empty gives no source.</summary>
    public static MediaSource FromUri(string uri)
    {
        if (string.IsNullOrEmpty(uri))
            return null;

        return new MediaSource(new Uri(uri, UriKind.RelativeOrAbsolute));
    }
}
