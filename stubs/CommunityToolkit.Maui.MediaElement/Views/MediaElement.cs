// Stand-in for the CommunityToolkit.Maui.MediaElement package (video player): MediaElement, a
// plain view that keeps its source and a playing / paused / stopped state. Nothing is decoded
// or drawn.
//
// Host hook (the only member beyond what the app calls, apart from reading CurrentState):
// - PlayToEnd(): plays the current source to its end, as a user watching the whole video;
//   the state ends Stopped and MediaEnded is raised. Throws when there is no source.
namespace CommunityToolkit.Maui.Views;

public enum MediaElementState
{
    Stopped,
    Playing,
    Paused
}

public class MediaElement : View
{
    public static readonly BindableProperty ShouldAutoPlayProperty =
        BindableProperty.Create(nameof(ShouldAutoPlay), typeof(bool), typeof(MediaElement), false);

    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement), null,
            propertyChanged: OnSourceChanged);

    public event EventHandler MediaEnded;

    public bool ShouldAutoPlay
    {
        get => (bool)GetValue(ShouldAutoPlayProperty);
        set => SetValue(ShouldAutoPlayProperty, value);
    }

    public MediaSource Source
    {
        get => (MediaSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public MediaElementState CurrentState { get; private set; } = MediaElementState.Stopped;

    public void Pause()
    {
        if (CurrentState == MediaElementState.Playing)
            CurrentState = MediaElementState.Paused;
    }

    public void Stop()
    {
        CurrentState = MediaElementState.Stopped;
    }

    /// <summary>Host hook: plays the current source to its end and raises MediaEnded.</summary>
    public void PlayToEnd()
    {
        if (Source == null)
            throw new InvalidOperationException("The media element has no source to play.");

        CurrentState = MediaElementState.Stopped;
        MediaEnded?.Invoke(this, EventArgs.Empty);
    }

    // A new source starts playing at once when ShouldAutoPlay is set; otherwise it waits stopped.
    private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var element = (MediaElement)bindable;
        element.CurrentState = newValue != null && element.ShouldAutoPlay
            ? MediaElementState.Playing
            : MediaElementState.Stopped;
    }
}
