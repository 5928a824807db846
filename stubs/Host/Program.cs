// Stand-in for the Android device and MAUI's platform layer: the start program (stubs/Host).
// It starts the app the way Android does (MauiProgram.CreateMauiApp, then the App, then its
// window, on one UI thread with a dispatcher), supplies Essentials' platform services, and
// instead of drawing prints the visible screen after each command it reads from standard input.
//
// Settings (environment variables):
//   FENVATIX_DATA         the app's data folder = FileSystem.AppDataDirectory (default
//                         ./fenvatix-data). Inside it: cache/ (CacheDirectory) and shared_prefs/
//                         (Preferences: one JSON file per shared name, "default.json" for none,
//                         e.g. shared_prefs/titanium.json = {"session_id": "abc"}). The app's
//                         Titanium import looks for old videos in <parent of it>/app_appdata.
//   FENVATIX_SERVICE_URL  the service address the app's ConfigManager reads, e.g.
//                         http://127.0.0.1:5080/api/. Unset: the host starts the service
//                         stand-in (stubs/Server) in-process on a free loopback port and sets it
//                         to "<its base>api/" before the app starts.
//   FENVATIX_POSITION     the device's position, "lat,lon" (e.g. 52.52,13.40); unset: none
//                         (Geolocation answers null).
//   FENVATIX_NETWORK      wifi (default), cellular or none (Connectivity).
//   FENVATIX_LOCALE       the device's language and region (default en-US): the process's
//                         culture, as a phone's locale is the app's starting culture.
//   FENVATIX_QUIET_MS     how long the app must be quiet to count as settled (default 300).
//   FENVATIX_SETTLE_MS    the longest wait for the app to settle after a command (default 15000).
//   FENVATIX_SERVER_LOG   1: the in-process service stand-in logs each request to stderr.
//   FENVATIX_HOST_TRACE   1: the host notes on stderr how each wait for the app ended, and
//                         the stack traces of the errors it prints.
// The app's package files (FileSystem.OpenAppPackageFileAsync) are the app project's
// Resources/Raw files, which its build copies to this program's output (Resources/Raw/).
//
// Commands (one a line; blank lines and lines starting with # are skipped):
//   tap N | tap TEXT      tap element N, or the first element whose text contains TEXT (else
//                         the first of that kind: "tap Pin"); buttons click, tap gestures fire
//                         (command and Tapped), list rows are tapped (selection, ItemTapped),
//                         another carousel item is scrolled to, switches and check boxes toggle,
//                         map pins are clicked
//   type N TEXT           set the text of entry/editor N (N may also be a word of its placeholder)
//   enter N               its return key (Completed, ReturnCommand)
//   back                  the Android back button: the top popup (closed unless it keeps
//                         itself), else the modal page / page / navigation page; with nothing
//                         to go back to the app closes ("[app closed]", exit)
//   swipe left|right      the carousel on the screen to its next / previous item
//   refresh               pull to refresh (RefreshView, or a ListView that has it)
//   link URL              open an app link (DCApplication.AppLinkOpened, as MainActivity does)
//   push TYPE             tap a notification whose data is {"type": TYPE}
//   play                  watch the video on the screen to its end
//   sleep | resume        the app to the background / back (OnSleep / OnResume); while it is in
//                         the background, only link and push (which bring it back) reach it
//   wait SECONDS          let time pass         screen   print the screen again
//   quit                  (also at the end of input)
// While a popup is open it covers the page: only its elements take taps and typing.
//
// Output: after each command, once the app has settled, the screen:
//   == PageType ==            (== PageType "Title" == when a navigation bar shows a title)
//   [1] Label "Welcome"
//   [2] Entry "E-mail" = "a@b.c"          (password entries show * for each character)
//   [3] Button "Login" (disabled)
//   [4] Tap "Did you forget your password?"   (an element with a tap gesture and its texts)
//   [5] Row "Title | [thumb.jpg]"             (list rows; images as [name])
//   == popup PopupType ==     (the top popup, numbering on)
//   >                         (the prompt; piped commands are echoed after it)
// Element kinds: Label, Button, ImageButton, Entry, Editor, SearchBar, Switch, CheckBox,
// RadioButton, Picker, Image, Tap, Row, Group, Item (carousel), Map, Pin, Video, Lottie, Busy,
// Loading, Progress, Refreshing, WebView, ToolbarItem; states in brackets: (on)/(off),
// (selected), (disabled), (current), (playing)/(stopped)/(paused). Loopback addresses are shown
// without host and port. Other lines: "[error] Type: message" (an exception nothing in the app
// caught, or a command that could not be done: then no screen follows, only the prompt),
// "[launcher] URL", "[system] QUESTION" (the next input line answers it), "[app closed]",
// "[app crashed]".
//
// Settling: the host waits until the UI thread has nothing queued, running or scheduled, no
// async void method started on it is still running, no HTTP request is in flight, the process
// uses (almost) no processor time, and no one-shot timer (Task.Delay) ends within 3 s, all for
// the quiet period; or, for work that never ends (a spinner's loop), until no request is in
// flight and the screen has not changed for 2 s; at most FENVATIX_SETTLE_MS.
using FenvaTix.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;

namespace FenvaTix.Host;

sealed class Settings
{
    public string DataDir;
    public string ServiceUrl;
    public Location Position;
    public string Network;
    public System.Globalization.CultureInfo Locale;
    public string PackageDir;
    public int QuietMs;
    public int SettleMs;
    public bool ServerLog;

    public static Settings Read()
    {
        string Env(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;
        int Ms(string name, int fallback) => int.TryParse(Env(name), out var v) && v >= 0 ? v : fallback;

        var settings = new Settings
        {
            DataDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Env("FENVATIX_DATA") ?? "fenvatix-data")),
            ServiceUrl = Env("FENVATIX_SERVICE_URL"),
            Network = (Env("FENVATIX_NETWORK") ?? "wifi").Trim().ToLowerInvariant(),
            PackageDir = Path.Combine(AppContext.BaseDirectory, "Resources", "Raw"),
            QuietMs = Ms("FENVATIX_QUIET_MS", 300),
            SettleMs = Ms("FENVATIX_SETTLE_MS", 15000),
            ServerLog = Env("FENVATIX_SERVER_LOG") == "1",
        };
        try
        {
            settings.Locale = System.Globalization.CultureInfo.GetCultureInfo(Env("FENVATIX_LOCALE") ?? "en-US");
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            throw new ArgumentException($"FENVATIX_LOCALE is not a known culture: '{Env("FENVATIX_LOCALE")}'.");
        }
        if (settings.Network is not ("wifi" or "cellular" or "none"))
            throw new ArgumentException($"FENVATIX_NETWORK must be wifi, cellular or none, not '{settings.Network}'.");
        if (Env("FENVATIX_POSITION") is string position)
        {
            var parts = position.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon))
                throw new ArgumentException($"FENVATIX_POSITION must be \"lat,lon\", not '{position}'.");
            settings.Position = new Location(lat, lon);
        }
        return settings;
    }
}

/// <summary>Everything the host prints goes through here, one whole line at a time.</summary>
static class Output
{
    static readonly object Lock = new();

    public static void Line(string text)
    {
        lock (Lock)
            Console.Out.Write(text + "\n");
    }

    public static void Prompt()
    {
        lock (Lock)
        {
            Console.Out.Write("> ");
            Console.Out.Flush();
        }
    }

    public static void Error(Exception e)
    {
        while ((e is System.Reflection.TargetInvocationException or AggregateException) && e.InnerException != null)
            e = e.InnerException;
        Line($"[error] {e.GetType().Name}: {System.Text.RegularExpressions.Regex.Replace(e.Message, @"\s+", " ").Trim()}");
    }
}

static class Program
{
    static UiThread _ui;
    static Settings _settings;
    static AppHost _host;
    static RunningServer _server;
    static TaskCompletionSource<string> _question;
    static string _questionText;
    static readonly object QuestionLock = new();

    static int Main(string[] args)
    {
        Console.InputEncoding = System.Text.Encoding.UTF8;
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // An exception no one catches off the UI thread ends the process, as it crashes an app
        // on a phone: it is printed first.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception crash)
                Output.Error(crash);
            Output.Line("[app crashed]");
        };
        TaskScheduler.UnobservedTaskException += (_, e) => e.SetObserved();

        try
        {
            _settings = Settings.Read();
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }

        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = _settings.Locale;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = _settings.Locale;
        System.Globalization.CultureInfo.CurrentCulture = _settings.Locale;
        System.Globalization.CultureInfo.CurrentUICulture = _settings.Locale;
        HttpWatch.Instance.Start();
        if (_settings.ServiceUrl == null)
        {
            try
            {
                _server = StandInServer.StartAsync(log: _settings.ServerLog ? Console.Error : null).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"The service stand-in did not start: {e.Message}");
                return 2;
            }
            _settings.ServiceUrl = _server.ApiAddress;
            Environment.SetEnvironmentVariable("FENVATIX_SERVICE_URL", _server.ApiAddress);
        }

        _ui = new UiThread();
        DispatcherProvider.SetCurrent(_ui);
        Essentials.Install(_settings, _ui);
        _host = new AppHost(_ui);
        try
        {
            OnUi(() => { _host.Start(); return 0; });
        }
        catch (Exception e)
        {
            Output.Error(e);
            Trace(e.ToString());
            Output.Line("[app closed]");
            return 1;
        }

        var commands = new Commands(_host, _ui);
        SettleAndShow();
        while (true)
        {
            var line = ReadLine();
            if (line == null)
                Quit();
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            if (commands.Run(line))
                SettleAndShow();
            else
                Output.Prompt(); // the command printed an error line and changed nothing
        }
    }

    /// <summary>
    /// Runs host work on the UI thread. A UI thread that stays blocked (the app waiting on
    /// itself) is what Android reports as "application not responding": the run ends.
    /// </summary>
    public static T OnUi<T>(Func<T> func, bool host = false)
    {
        var task = Task.Run(() => _ui.Invoke(func, host));
        if (!task.Wait(TimeSpan.FromMilliseconds(Math.Max(_settings.SettleMs, 1000) * 2)))
        {
            Output.Line("[error] NotResponding: the app's UI thread is blocked");
            AppClosed();
        }
        return task.GetAwaiter().GetResult();
    }

    static string ReadLine()
    {
        var line = Console.In.ReadLine()?.TrimEnd('\r');
        if (line != null && Console.IsInputRedirected)
            Output.Line(line); // echo piped commands after the prompt, so the output reads as a session
        else if (line == null && Console.IsInputRedirected)
            Output.Line("");
        return line;
    }

    public static void Quit()
    {
        Console.Out.Flush();
        Environment.Exit(0);
    }

    /// <summary>The app ended itself (Application.Quit) or went back from its root page.</summary>
    public static void AppClosed()
    {
        Output.Line("[app closed]");
        Quit();
    }

    /// <summary>
    /// A system dialog (as Android's permission question): shown once the app has stopped
    /// working; the next input line is the answer.
    /// </summary>
    public static Task<string> AskSystem(string text)
    {
        var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (QuestionLock)
        {
            _question = tcs;
            _questionText = text;
        }
        return tcs.Task;
    }

    static bool TakeQuestion(out TaskCompletionSource<string> question, out string text)
    {
        lock (QuestionLock)
        {
            question = _question;
            text = _questionText;
            _question = null;
            return question != null;
        }
    }

    static bool QuestionPending
    {
        get
        {
            lock (QuestionLock)
                return _question != null;
        }
    }

    public static void SettleAndShow(int extraWaitMs = 0)
    {
        if (extraWaitMs > 0)
            Thread.Sleep(extraWaitMs);
        while (true)
        {
            Settle();
            if (!TakeQuestion(out var question, out var text))
                break;
            Output.Line($"[system] {text}");
            Output.Prompt();
            var answer = ReadLine();
            while (answer != null && (answer.Trim().Length == 0 || answer.TrimStart().StartsWith('#')))
                answer = ReadLine();
            if (answer == null)
            {
                question.TrySetResult("");
                Quit();
            }
            question.TrySetResult(answer.Trim());
        }
        Output.Line(OnUi(_host.ShowScreen, host: true));
        Output.Prompt();
    }

    /// <summary>
    /// Waits until the app has settled: nothing queued, running or scheduled on the UI thread,
    /// no async void method of the app still running, no HTTP request in flight, the process
    /// not busy (work off the UI thread, no thread-pool thread running a work item), no delay
    /// (one-shot timer) ending within 3 s, and all of it for the quiet period. Something that
    /// never ends (a loading animation's loop, say) is settled once no request is in flight and
    /// the screen has stayed the same for 2 s; and nothing waits longer than FENVATIX_SETTLE_MS.
    /// </summary>
    static void Settle()
    {
        const int StableMs = 2000;
        var start = Environment.TickCount64;
        string lastScreen = null;
        long screenSince = start, lastLook = 0;
        while (true)
        {
            Thread.Sleep(15);
            var now = Environment.TickCount64;
            if (QuestionPending || now - start >= _settings.SettleMs)
            {
                Trace($"settle: {(QuestionPending ? "question" : "gave up")} after {now - start} ms");
                return;
            }
            var httpQuiet = HttpWatch.Instance.InFlight == 0 && now - HttpWatch.Instance.LastChange >= _settings.QuietMs;
            var cpuQuiet = Cpu.UsedMs(_settings.QuietMs) <= _settings.QuietMs * 0.1 && ThreadPool.PendingWorkItemCount == 0 && PoolThreadsBusy == 0;
            if (httpQuiet && cpuQuiet && !_ui.HasWork && _ui.PendingOperations == 0 && now - _ui.LastActivity >= _settings.QuietMs
                && !TimerWatch.OneShotDueWithin(TimerHorizonMs))
            {
                // What the platform would do with the new screen (handlers for new navigation
                // pages, a carousel's first item) may start more work.
                if (!OnUi(_host.PlatformPass))
                {
                    Trace($"settle: quiet after {now - start} ms");
                    return;
                }
                continue;
            }
            if (httpQuiet && now - start >= StableMs / 2 && now - lastLook >= 200)
            {
                lastLook = now;
                var screen = OnUi(_host.ShowScreen, host: true);
                if (screen != lastScreen)
                {
                    lastScreen = screen;
                    screenSince = now;
                }
                else if (now - screenSince >= StableMs)
                {
                    OnUi(_host.PlatformPass);
                    Trace($"settle: screen stable after {now - start} ms (async operations {_ui.PendingOperations}, UI work {_ui.HasWork})");
                    return;
                }
            }
        }
    }

    static readonly CpuWatch Cpu = new();

    /// <summary>Thread-pool threads running a work item now (an app's Task.Run body, say).</summary>
    static int PoolThreadsBusy
    {
        get
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available;
        }
    }

    /// <summary>A one-shot timer (Task.Delay) due within this counts as work still to come.</summary>
    const int TimerHorizonMs = 3000;

    static readonly bool Tracing = Environment.GetEnvironmentVariable("FENVATIX_HOST_TRACE") == "1";

    /// <summary>FENVATIX_HOST_TRACE=1: the host's own notes on stderr.</summary>
    public static void Trace(string text)
    {
        if (Tracing)
            Console.Error.WriteLine($"[host] {text}");
    }
}

/// <summary>
/// The app on this "device": started as Android starts it, with its window's lifecycle, the
/// back button, and the screen as last printed. Its methods run on the UI thread.
/// </summary>
sealed class AppHost
{
    readonly UiThread _ui;
    IMauiContext _context;

    public AppHost(UiThread ui) => _ui = ui;

    public Application App { get; private set; }
    public Window Window { get; private set; }
    public Screen LastScreen { get; private set; }
    public bool Asleep { get; private set; }

    /// <summary>
    /// As Android's MauiApplication and MauiAppCompatActivity do: build the MauiApp, publish it
    /// as IPlatformApplication.Current, resolve the App, give it a handler, create its window
    /// (which raises the first page's Appearing), give the window a handler, then the window's
    /// Created (the App's OnStart) and Activated.
    /// </summary>
    public void Start()
    {
        var mauiApp = FenvaTix.App.Student.MauiProgram.CreateMauiApp();
        var platform = new HostPlatformApplication { Services = mauiApp.Services };
        IPlatformApplication.Current = platform;
        _context = new MauiContext(new HostServices(mauiApp.Services, _ui));
        OneSignalSDK.DotNet.OneSignal.Notifications.PermissionPrompt = async () =>
            (await Program.AskSystem("Allow notifications? (allow/deny)")).ToLowerInvariant() is "allow" or "yes" or "y";

        var app = mauiApp.Services.GetRequiredService<IApplication>();
        platform.Application = app;
        App = (Application)app;
        App.Handler = new StubHandler(_context);
        Window = (Window)app.CreateWindow(new ActivationState(_context));
        Window.Handler = new StubHandler(_context);
        // A platform gives each page it shows a handler: navigation pages get theirs as they
        // come (pushed modally or set as the window's page), before they navigate.
        Window.ModalPushing += (_, e) =>
        {
            if (e.Modal is NavigationPage nav)
                Attach(nav);
        };
        Window.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window.Page) && Window.Page is NavigationPage nav)
                Attach(nav);
        };
        ScreenReader.PlatformPass(this);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    }

    /// <summary>Gives a navigation page its handler stand-in; true if it had none.</summary>
    public bool Attach(NavigationPage nav)
    {
        if (nav.Handler != null)
            return false;
        nav.Handler = new StubViewHandler(_context, _ui);
        return true;
    }

    public string ShowScreen()
    {
        LastScreen = ScreenReader.Read(Window);
        return LastScreen.Text.ToString().TrimEnd('\n');
    }

    public bool PlatformPass() => ScreenReader.PlatformPass(this);

    /// <summary>
    /// Android's back button: the top popup first (as Mopups does: it closes unless its
    /// OnBackButtonPressed keeps it), else the window (modal page, page, navigation page); when
    /// nothing takes it, the activity finishes and the app closes.
    /// </summary>
    public void Back()
    {
        var popups = Mopups.Services.MopupService.Instance.PopupStack;
        if (popups.Count > 0)
        {
            if (!popups[popups.Count - 1].SendBackButtonPressed())
                _ = Mopups.Services.MopupService.Instance.PopAsync();
            return;
        }
        if (!((IWindow)Window).BackButtonClicked())
            Program.AppClosed();
    }

    /// <summary>The app goes to the background (Android: onPause, onStop).</summary>
    public void Sleep()
    {
        if (Asleep)
            throw new InvalidOperationException("the app is already in the background");
        ((IWindow)Window).Deactivated();
        ((IWindow)Window).Stopped();
        Asleep = true;
    }

    /// <summary>The app comes back (Android: onRestart, onStart, onResume).</summary>
    public void Resume()
    {
        if (!Asleep)
            throw new InvalidOperationException("the app is not in the background");
        ((IWindow)Window).Resumed();
        ((IWindow)Window).Activated();
        Asleep = false;
    }
}
