// Stand-in for the Android device and MAUI's platform layer (part of stubs/Host): what a person
// does to the phone, one command a line: taps, typing, the back button, swipes, pull to
// refresh, an app link, a notification tap, watching a video, putting the app in the
// background, waiting. Each acts on the screen as last printed, on the UI thread.
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace FenvaTix.Host;

sealed class Commands
{
    readonly AppHost _host;

    public Commands(AppHost host, UiThread ui) => _host = host;

    /// <summary>Runs one command line. True: something was done, show the settled screen.</summary>
    public bool Run(string line)
    {
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        if (_host.Asleep && verb is "tap" or "type" or "enter" or "back" or "swipe" or "refresh" or "play")
            return Fail("the app is in the background; resume it first");
        // A link or a notification tapped while the app is in the background brings it back.
        if (_host.Asleep && verb is "link" or "push")
            App(_host.Resume);
        switch (verb)
        {
            case "tap":
                return Tap(rest);
            case "type":
                return TypeText(rest);
            case "enter":
                return Enter(rest);
            case "back":
                return App(_host.Back);
            case "swipe":
                return Swipe(rest);
            case "refresh":
                return Refresh();
            case "link":
                if (!Uri.TryCreate(rest, UriKind.Absolute, out var uri))
                    return Fail($"link needs an absolute URL, not '{rest}'");
                return App(() => FenvaTix.App.Base.DCApplication.AppLinkOpened(uri));
            case "push":
                if (rest.Length == 0)
                    return Fail("push needs a type, e.g. push list");
                return App(() => OneSignalSDK.DotNet.OneSignal.Notifications.RaiseClicked(new Dictionary<string, object> { ["type"] = rest }));
            case "play":
                return Play();
            case "sleep":
                return _host.Asleep ? Fail("the app is already in the background") : App(_host.Sleep);
            case "resume":
                return !_host.Asleep ? Fail("the app is not in the background") : App(_host.Resume);
            case "wait":
                if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
                    return Fail($"wait needs seconds, not '{rest}'");
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                return true;
            case "screen":
                return true;
            case "quit":
            case "exit":
                Program.Quit();
                return false;
            default:
                return Fail($"unknown command: {line}");
        }
    }

    static bool Fail(string message)
    {
        Output.Line($"[error] {message}");
        return false;
    }

    /// <summary>Runs an action of the app on the UI thread; what it throws is printed.</summary>
    static bool App(Action action)
    {
        Program.OnUi(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Output.Error(e);
            }
            return 0;
        });
        return true;
    }

    Screen Screen => _host.LastScreen;

    /// <summary>
    /// An element by its number, or the first whose text contains the given text (exact case
    /// first, then any case), or else the first of that kind ("tap Pin", "tap Switch"). While
    /// a popup is open, only its elements can be used: it covers the page.
    /// </summary>
    ScreenItem Find(string reference, Func<ScreenItem, bool> usable, out string error)
    {
        error = null;
        var items = Screen?.Items ?? new List<ScreenItem>();
        if (int.TryParse(reference, out var number))
        {
            if (number < 1 || number > items.Count)
            {
                error = $"no element {number} on the screen";
                return null;
            }
            var item = items[number - 1];
            if (Screen.Popup != null && !item.InPopup)
            {
                error = $"element {number} is covered by the popup {Screen.Popup.GetType().Name}";
                return null;
            }
            return item;
        }
        if (reference.Length == 0)
        {
            error = "which element? give its number or a text";
            return null;
        }
        // While a popup is open it covers the page: only its own elements take input.
        var candidates = items.Where(i => usable(i) && (Screen.Popup == null || i.InPopup)).ToList();
        var found = candidates.FirstOrDefault(i => i.Text.Contains(reference, StringComparison.Ordinal))
            ?? candidates.FirstOrDefault(i => i.Text.Contains(reference, StringComparison.OrdinalIgnoreCase))
            ?? candidates.FirstOrDefault(i => i.Kind.Equals(reference, StringComparison.OrdinalIgnoreCase));
        if (found == null)
            error = $"no element with the text '{reference}' on the screen";
        return found;
    }

    bool Tap(string reference)
    {
        var item = Find(reference, i => i.Tap != null, out var error);
        if (item == null)
            return Fail(error);
        if (item.Tap == null)
            return Fail($"{item.Kind} {item.Number} does nothing when tapped");
        if (!item.Enabled)
            return Fail($"{item.Kind} {item.Number} is disabled");
        return App(item.Tap);
    }

    bool TypeText(string rest)
    {
        var space = rest.IndexOf(' ');
        var reference = space < 0 ? rest : rest[..space];
        var text = space < 0 ? "" : rest[(space + 1)..];
        var item = Find(reference, i => i.Type != null, out var error);
        if (item == null)
            return Fail(error);
        if (item.Type == null)
            return Fail($"{item.Kind} {item.Number} takes no text");
        if (!item.Enabled)
            return Fail($"{item.Kind} {item.Number} is disabled");
        return App(() => item.Type(text));
    }

    bool Enter(string reference)
    {
        var item = Find(reference, i => i.Enter != null, out var error);
        if (item == null)
            return Fail(error);
        if (item.Enter == null)
            return Fail($"{item.Kind} {item.Number} has no return key");
        return App(item.Enter);
    }

    bool Swipe(string direction)
    {
        var step = direction.ToLowerInvariant() switch { "left" => 1, "right" => -1, _ => 0 };
        if (step == 0)
            return Fail("swipe left or swipe right");
        var carousel = Screen?.Visible.OfType<CarouselView>().FirstOrDefault();
        if (carousel == null)
            return Fail("nothing to swipe on the screen");
        return App(() => ScreenReader.ScrollCarousel(carousel, carousel.Position + step));
    }

    /// <summary>Pull to refresh: the first RefreshView on the screen, else a list that has it.</summary>
    bool Refresh()
    {
        var visible = Screen?.Visible ?? new List<Element>();
        var target = Program.OnUi(() =>
            (Element)visible.OfType<RefreshView>().FirstOrDefault(r => r.IsEnabled)
            ?? visible.OfType<ListView>().FirstOrDefault(l => l.IsEnabled && l.IsPullToRefreshEnabled), host: true);
        switch (target)
        {
            case RefreshView refreshView:
                return App(() => ((IRefreshView)refreshView).IsRefreshing = true);
            case ListView list:
                return App(() =>
                {
                    list.IsRefreshing = true;
                    ((IListViewController)list).SendRefreshing();
                });
            default:
                return Fail("nothing to refresh on the screen");
        }
    }

    bool Play()
    {
        var media = Screen?.Visible.OfType<MediaElement>().FirstOrDefault();
        if (media == null)
            return Fail("no video on the screen");
        return App(media.PlayToEnd);
    }
}
