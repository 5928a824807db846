// Stand-in for the Mopups package (popup navigation): MopupService.Instance, a working popup
// stack without a platform. A pushed popup gets the app's first Window (or, without one, the
// Application) as its parent, so its resources resolve; its appearing is raised (MAUI raises it
// only for a page under a Window that belongs to the Application, as on a device). A popped
// popup gets its disappearing raised and is detached. Changes run on the UI thread. The animate
// flags are accepted and ignored: nothing is drawn.
using System.Collections.ObjectModel;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Services;

public static class MopupService
{
    public static IPopupNavigation Instance { get; } = new PopupNavigation();
}

internal class PopupNavigation : IPopupNavigation
{
    private readonly List<PopupPage> _stack = new List<PopupPage>();

    public IReadOnlyList<PopupPage> PopupStack { get; }

    public PopupNavigation()
    {
        PopupStack = new ReadOnlyCollection<PopupPage>(_stack);
    }

    public Task PushAsync(PopupPage page, bool animate = true)
    {
        ArgumentNullException.ThrowIfNull(page);

        return OnUiThread(() =>
        {
            if (_stack.Contains(page))
                throw new InvalidOperationException("The popup is already on the popup stack.");

            var application = Application.Current;
            page.Parent = (Element)application?.Windows.FirstOrDefault() ?? application;
            _stack.Add(page);
            // Page.SendAppearing (public, hidden from IntelliSense) is what MAUI's platform layer
            // calls when a page is shown; it runs OnAppearing and the Appearing event.
            page.SendAppearing();
        });
    }

    public Task PopAsync(bool animate = true)
    {
        return OnUiThread(() =>
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("There is no popup on the popup stack.");

            Remove(_stack[_stack.Count - 1]);
        });
    }

    public Task PopAllAsync(bool animate = true)
    {
        return OnUiThread(() =>
        {
            while (_stack.Count > 0)
                Remove(_stack[_stack.Count - 1]);
        });
    }

    private void Remove(PopupPage page)
    {
        _stack.Remove(page);
        page.SendDisappearing();
        page.Parent = null;
    }

    private static Task OnUiThread(Action action)
    {
        var dispatcher = FindDispatcher();
        if (dispatcher != null && dispatcher.IsDispatchRequired)
            return dispatcher.DispatchAsync(action);

        try
        {
            action();
            return Task.CompletedTask;
        }
        catch (Exception exception)
        {
            return Task.FromException(exception);
        }
    }

    private static IDispatcher FindDispatcher()
    {
        try
        {
            return Application.Current?.Dispatcher;
        }
        catch (InvalidOperationException)
        {
            // No dispatcher anywhere (a plain test program): run on the calling thread.
            return null;
        }
    }
}
