/*
 * Opens a PlayerPage modally over the current main page for a URL, with an optional completion
 * callback.
 */
using FenvaTix.App.Base.Views.Player;

namespace FenvaTix.App.Base.Services;

public class VideoPlayer
{
    public async Task PlayVideo(string url)
    {
        await PlayVideo(url, null);
    }

    public async Task PlayVideo(string url, Action onComplete)
    {
        PlayerPage playerPage = new PlayerPage(url, onComplete);
        // The task completes once the page is pushed, not when playback ends.
        await Application.Current.MainPage.Navigation.PushModalAsync(playerPage);
    }
}
