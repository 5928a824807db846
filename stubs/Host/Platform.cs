// Stand-in for the Android device and MAUI's platform layer (part of stubs/Host): the UI thread
// with its dispatcher, the tiny handler stand-ins that MAUI's navigation needs, the animation
// ticker, the watch on HTTP requests, and the Essentials platform services (file system,
// preferences, device, display, app, network, launcher, location) installed through Essentials'
// internal SetCurrent/SetDefault hooks.
//
// MAUI 10 without a platform: Window, modal navigation, Loaded/Unloaded and Appearing of the
// first page work as they are once the window belongs to the Application; a NavigationPage only
// raises its pages' Appearing/Disappearing and Navigated events, and only completes
// InsertPageBefore/PopToRoot/Push/Pop as on a device, when it has a handler that answers
// "RequestNavigation" (StubViewHandler). What is reached by reflection (internal members):
// Essentials' FileSystem.SetCurrent, Preferences.SetDefault, DeviceInfo.SetCurrent,
// DeviceDisplay.SetCurrent, AppInfo.SetCurrent, Connectivity.SetCurrent, Launcher.SetDefault,
// Geolocation.SetDefault and MainThread.SetCustomImplementation; TapGestureRecognizer.SendTapped
// and its Tapped event's field (Screen.cs); .NET's System.Threading.TimerQueue (TimerWatch).
// Everything else is public API that platforms call (IWindow's lifecycle and BackButtonClicked,
// IStackNavigation.NavigationFinished, ListView.NotifyRowTapped, Button.SendClicked, ...).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace FenvaTix.Host;

/// <summary>
/// The one UI thread: a work queue served by a dedicated thread, which is also the thread's
/// SynchronizationContext (so awaits in app code come back to it), MAUI's IDispatcher and its
/// IDispatcherProvider (the dispatcher exists only for this thread, as on a phone). It counts
/// what is still going on, for the host's "has the app settled" test: queued and running work,
/// delayed work and timers, and async void methods that have started here and not finished.
/// </summary>
sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly object _lock = new();
    readonly Queue<(Action Action, bool Host)> _queue = new();
    readonly Thread _thread;
    readonly ConcurrentDictionary<object, byte> _timers = new();
    long _lastActivity = Environment.TickCount64;
    int _pendingOperations;
    int _pendingDelayed;
    bool _busy;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
        _thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == _thread;
    /// <summary>Environment.TickCount64 when app work last ran or an async operation ended.</summary>
    public long LastActivity => Interlocked.Read(ref _lastActivity);
    /// <summary>Async void methods started on this thread that have not completed.</summary>
    public int PendingOperations => Volatile.Read(ref _pendingOperations);
    /// <summary>Work queued, running, or due later (DispatchDelayed, running timers).</summary>
    public bool HasWork
    {
        get
        {
            lock (_lock)
                return _busy || _queue.Count > 0 || _pendingDelayed > 0;
        }
    }

    public void Touch() => Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);

    /// <summary>Queues work. Host work (printing the screen) does not count as app activity.</summary>
    public void Enqueue(Action action, bool host = false)
    {
        lock (_lock)
        {
            _queue.Enqueue((action, host));
            Monitor.Pulse(_lock);
        }
    }

    /// <summary>Runs work on the UI thread and waits for it; its exception is thrown here.</summary>
    public T Invoke<T>(Func<T> func, bool host = false)
    {
        if (IsUiThread)
            return func();
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Enqueue(() =>
        {
            try { result = func(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        }, host);
        done.Wait();
        if (error != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        return result;
    }

    public void Invoke(Action action, bool host = false) => Invoke<object>(() => { action(); return null; }, host);

    void Loop()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            (Action Action, bool Host) item;
            lock (_lock)
            {
                while (_queue.Count == 0)
                    Monitor.Wait(_lock);
                item = _queue.Dequeue();
                _busy = true;
            }
            try
            {
                item.Action();
            }
            catch (Exception e)
            {
                Program.Trace(e.ToString());
                // What reaches here is an exception that nothing in the app caught: above all
                // those of async void handlers, which their builder re-throws on this context.
                Output.Error(e);
            }
            finally
            {
                lock (_lock)
                    _busy = false;
                if (!item.Host)
                    Touch();
            }
        }
    }

    // SynchronizationContext: awaits in app code resume here; async void methods report here.
    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted()
    {
        Interlocked.Increment(ref _pendingOperations);
        Touch();
    }

    public override void OperationCompleted()
    {
        Interlocked.Decrement(ref _pendingOperations);
        Touch();
    }

    // IDispatcher
    public bool IsDispatchRequired => !IsUiThread;

    public bool Dispatch(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        Enqueue(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        lock (_lock)
            _pendingDelayed++;
        Timer timer = null;
        timer = new Timer(_ =>
        {
            _timers.TryRemove(timer, out var _);
            timer.Dispose();
            Enqueue(action);
            lock (_lock)
                _pendingDelayed--;
        });
        _timers[timer] = 0;
        timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    // IDispatcherProvider: only the UI thread has a dispatcher, as on a phone.
    public IDispatcher GetForCurrentThread() => IsUiThread ? this : null;

    internal void TimerRunning(bool running)
    {
        lock (_lock)
            _pendingDelayed += running ? 1 : -1;
    }

    sealed class UiTimer : IDispatcherTimer
    {
        readonly UiThread _ui;
        Timer _timer;

        public UiTimer(UiThread ui) => _ui = ui;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            if (_timer != null)
                return;
            _ui.TimerRunning(true);
            _timer = new Timer(_ => _ui.Enqueue(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (_timer == null)
                return;
            _timer.Dispose();
            _timer = null;
            _ui.TimerRunning(false);
        }

        void OnTick()
        {
            if (_timer == null)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>
/// Animations finish at once, as on a phone with animations turned off: MAUI's tweener ends an
/// animation immediately when the ticker says the system has animations disabled. Nothing is
/// drawn, and no timer keeps the UI thread busy.
/// </summary>
sealed class HostTicker : ITicker
{
    public bool IsRunning { get; private set; }
    public bool SystemEnabled => false;
    public int MaxFps { get; set; } = 60;
    public Action Fire { get; set; }
    public void Start() => IsRunning = true;
    public void Stop() => IsRunning = false;
}

/// <summary>
/// The services the platform's MauiContext hands to elements: the app's services, with this
/// host's dispatcher and its instant animation manager in front.
/// </summary>
sealed class HostServices : IServiceProvider, IKeyedServiceProvider
{
    readonly IServiceProvider _inner;
    readonly UiThread _ui;
    readonly HostTicker _ticker = new();
    readonly AnimationManager _animations;

    public HostServices(IServiceProvider inner, UiThread ui)
    {
        _inner = inner;
        _ui = ui;
        _animations = new AnimationManager(_ticker);
    }

    public object GetService(Type serviceType)
    {
        if (serviceType == typeof(ITicker))
            return _ticker;
        if (serviceType == typeof(IAnimationManager))
            return _animations;
        if (serviceType == typeof(IDispatcher))
            return _ui;
        return _inner.GetService(serviceType);
    }

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        (_inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No keyed service {serviceType}.");
}

/// <summary>What Android's MauiApplication is to ServiceHelper: IPlatformApplication.Current.</summary>
sealed class HostPlatformApplication : IPlatformApplication
{
    public IServiceProvider Services { get; init; }
    public IApplication Application { get; set; }
}

/// <summary>
/// A handler stand-in for the Application and the Window: it gives them a MauiContext (so
/// elements find the dispatcher and the animation manager) and answers the few commands that
/// matter: the Application's "Terminate" (Application.Quit) closes the app.
/// </summary>
class StubHandler : IElementHandler
{
    static readonly object Platform = new();

    public StubHandler(IMauiContext context) => MauiContext = context;

    public object PlatformView => Platform;
    public IElement VirtualView { get; private set; }
    public IMauiContext MauiContext { get; private set; }
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void DisconnectHandler() => VirtualView = null;

    public virtual void Invoke(string command, object args = null)
    {
        if (command == "Terminate" && VirtualView is IApplication)
            Program.AppClosed();
    }
}

/// <summary>
/// A handler stand-in for NavigationPage. Without a handler MAUI changes a NavigationPage's
/// stack but raises none of the pages' Appearing/Disappearing and Navigated events; with one it
/// asks the handler to show the new stack ("RequestNavigation") and waits until the handler
/// reports it shown (IStackNavigation.NavigationFinished). Here it is shown on the UI thread's
/// next turn, as a platform does after its transition.
/// </summary>
sealed class StubViewHandler : StubHandler, IViewHandler
{
    readonly UiThread _ui;

    public StubViewHandler(IMauiContext context, UiThread ui) : base(context) => _ui = ui;

    public bool HasContainer { get; set; }
    public object ContainerView => null;
    IView IViewHandler.VirtualView => VirtualView as IView;
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }

    public override void Invoke(string command, object args = null)
    {
        if (command == "RequestNavigation" && args is NavigationRequest request && VirtualView is IStackNavigation stack)
            _ui.Enqueue(() => stack.NavigationFinished(request.NavigationStack));
    }
}

/// <summary>
/// Counts HTTP requests in flight in this process, whoever made the HttpClient: .NET's HTTP
/// handler reports each request's start and end to the "HttpHandlerDiagnosticListener".
/// </summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    public static readonly HttpWatch Instance = new();
    int _inFlight;
    long _lastChange = Environment.TickCount64;
    readonly List<IDisposable> _subscriptions = new();

    public int InFlight => Volatile.Read(ref _inFlight);
    public long LastChange => Interlocked.Read(ref _lastChange);

    public void Start() => _subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));

    void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
            lock (_subscriptions)
                _subscriptions.Add(listener.Subscribe(this, (name, _, _) => name == "System.Net.Http.Request" || name == "System.Net.Http.Response"));
    }

    void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
    {
        if (value.Key == "System.Net.Http.Request")
            Interlocked.Increment(ref _inFlight);
        else if (value.Key == "System.Net.Http.Response")
            Interlocked.Decrement(ref _inFlight);
        Interlocked.Exchange(ref _lastChange, Environment.TickCount64);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}

/// <summary>
/// How much processor time the process used lately. Work the app does off the UI thread
/// (Task.Run: making pages, reading files, loading its XAML for the first time) shows only here.
/// </summary>
sealed class CpuWatch
{
    readonly Queue<(long Tick, double CpuMs)> _samples = new();

    /// <summary>Samples now; returns the processor time used over the last windowMs.</summary>
    public double UsedMs(int windowMs)
    {
        var now = Environment.TickCount64;
        var cpu = Environment.CpuUsage.TotalTime.TotalMilliseconds;
        _samples.Enqueue((now, cpu));
        while (_samples.Count > 1 && now - _samples.Peek().Tick > windowMs * 2)
            _samples.Dequeue();
        var oldest = _samples.Peek();
        foreach (var sample in _samples)
            if (now - sample.Tick >= windowMs)
                oldest = sample;
        return now - oldest.Tick >= windowMs ? cpu - oldest.CpuMs : double.MaxValue;
    }
}

/// <summary>
/// One-shot timers that are about to fire: an app's "await Task.Delay(1000)" off the UI thread
/// (then navigating) is work still to come. .NET keeps its timers in the internal
/// System.Threading.TimerQueue; this reads them by reflection (without it, such delays are
/// simply not seen). Periodic timers (servers' heartbeats, connection pools) do not count.
/// </summary>
static class TimerWatch
{
    const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Type QueueType = typeof(Timer).Assembly.GetType("System.Threading.TimerQueue");
    static readonly Type TimerType = typeof(Timer).Assembly.GetType("System.Threading.TimerQueueTimer");
    static readonly PropertyInfo Instances = QueueType?.GetProperty("Instances", Any);
    static readonly PropertyInfo SharedLock = QueueType?.GetProperty("SharedLock", Any);
    static readonly PropertyInfo TickCount = QueueType?.GetProperty("TickCount64", Any);
    static readonly FieldInfo ShortTimers = QueueType?.GetField("_shortTimers", Any);
    static readonly FieldInfo LongTimers = QueueType?.GetField("_longTimers", Any);
    static readonly FieldInfo Next = TimerType?.GetField("_next", Any);
    static readonly FieldInfo StartTicks = TimerType?.GetField("_startTicks", Any);
    static readonly FieldInfo DueTime = TimerType?.GetField("_dueTime", Any);
    static readonly FieldInfo Period = TimerType?.GetField("_period", Any);
    static bool _broken = Instances == null || SharedLock == null || TickCount == null || ShortTimers == null
        || LongTimers == null || Next == null || StartTicks == null || DueTime == null || Period == null;

    /// <summary>Whether a one-shot timer fires within the next horizonMs.</summary>
    public static bool OneShotDueWithin(int horizonMs)
    {
        if (_broken)
            return false;
        try
        {
            var now = (long)TickCount.GetValue(null);
            foreach (var queue in (Array)Instances.GetValue(null))
            {
                var gate = (Lock)SharedLock.GetValue(queue);
                gate.Enter();
                try
                {
                    foreach (var head in new[] { ShortTimers.GetValue(queue), LongTimers.GetValue(queue) })
                        for (var timer = head; timer != null; timer = Next.GetValue(timer))
                        {
                            if ((uint)Period.GetValue(timer) != uint.MaxValue)
                                continue;
                            var due = (uint)DueTime.GetValue(timer);
                            if (due != uint.MaxValue && (long)StartTicks.GetValue(timer) + due - now <= horizonMs)
                                return true;
                        }
                }
                finally
                {
                    gate.Exit();
                }
            }
        }
        catch (Exception e)
        {
            _broken = true;
            Program.Trace("timer watch off: " + e.Message);
        }
        return false;
    }
}

/// <summary>The Essentials platform services, installed through Essentials' internal hooks.</summary>
static class Essentials
{
    public static void Install(Settings settings, UiThread ui)
    {
        SetHook(typeof(FileSystem), "SetCurrent", new HostFileSystem(settings));
        SetHook(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(settings.DataDir, "shared_prefs")));
        SetHook(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        SetHook(typeof(DeviceDisplay), "SetCurrent", new HostDeviceDisplay());
        SetHook(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        SetHook(typeof(Connectivity), "SetCurrent", new HostConnectivity(settings.Network));
        SetHook(typeof(Launcher), "SetDefault", new HostLauncher());
        SetHook(typeof(Geolocation), "SetDefault", new HostGeolocation(settings.Position));
        // MainThread has no platform here; MAUI 10 also bridges it to the app's dispatcher when
        // the MauiApp is built, this makes it work from the start.
        var mainThread = typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
            ?? throw new MissingMethodException("MainThread.SetCustomImplementation");
        mainThread.Invoke(null, new object[] { (Func<bool>)(() => ui.IsUiThread), (Action<Action>)(a => ui.Enqueue(a)) });
    }

    static void SetHook(Type type, string method, object implementation)
    {
        var hook = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, method);
        hook.Invoke(null, new[] { implementation });
    }
}

sealed class HostFileSystem : IFileSystem
{
    readonly Settings _settings;

    public HostFileSystem(Settings settings)
    {
        _settings = settings;
        Directory.CreateDirectory(AppDataDirectory);
        Directory.CreateDirectory(CacheDirectory);
    }

    public string AppDataDirectory => _settings.DataDir;
    public string CacheDirectory => Path.Combine(_settings.DataDir, "cache");

    string PackagePath(string filename)
    {
        ArgumentException.ThrowIfNullOrEmpty(filename);
        return Path.Combine(_settings.PackageDir, filename.Replace('\\', '/'));
    }

    public Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        var path = PackagePath(filename);
        if (!File.Exists(path))
            throw new FileNotFoundException($"The app package has no file '{filename}'.", path);
        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));
}

/// <summary>
/// Preferences: one JSON file per shared name in the data folder's shared_prefs/ (the default
/// name is "default"), e.g. shared_prefs/titanium.json = {"session_id": "abc"}.
/// </summary>
sealed class HostPreferences : IPreferences
{
    readonly string _dir;
    readonly object _lock = new();

    public HostPreferences(string dir) => _dir = dir;

    string FileOf(string sharedName) => Path.Combine(_dir, (string.IsNullOrEmpty(sharedName) ? "default" : sharedName) + ".json");

    JsonObject Load(string sharedName)
    {
        var file = FileOf(sharedName);
        if (!File.Exists(file))
            return new JsonObject();
        return JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? new JsonObject();
    }

    void Save(string sharedName, JsonObject values)
    {
        Directory.CreateDirectory(_dir);
        File.WriteAllText(FileOf(sharedName), values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (_lock)
            return Load(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (_lock)
        {
            var values = Load(sharedName);
            if (values.Remove(key))
                Save(sharedName, values);
        }
    }

    public void Clear(string sharedName = null)
    {
        lock (_lock)
        {
            var file = FileOf(sharedName);
            if (File.Exists(file))
                File.Delete(file);
        }
    }

    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (_lock)
        {
            var values = Load(sharedName);
            if (value == null)
                values.Remove(key);
            else
                values[key] = value is DateTime d ? JsonValue.Create(d.ToBinary()) : JsonSerializer.SerializeToNode(value);
            Save(sharedName, values);
        }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        lock (_lock)
        {
            if (!Load(sharedName).TryGetPropertyValue(key, out var node) || node == null)
                return defaultValue;
            try
            {
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.FromBinary(node.GetValue<long>());
                if (typeof(T) == typeof(string) && node is JsonValue v && !v.TryGetValue<string>(out _))
                    return (T)(object)node.ToJsonString();
                return node.Deserialize<T>();
            }
            catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException)
            {
                return defaultValue;
            }
        }
    }
}

sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Pixel 7";
    public string Manufacturer => "Google";
    public string Name => "Pixel 7";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
}

sealed class HostDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    // A 1080 x 2400 phone at density 2.625: 411 x 914 device-independent units.
    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
#pragma warning disable CS0067 // nothing rotates here
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
#pragma warning restore CS0067
}

sealed class HostAppInfo : IAppInfo
{
    static readonly Version AppVersion = typeof(FenvaTix.App.Student.App).Assembly.GetName().Version ?? new Version(1, 0, 0);

    public string PackageName => "com.fenvatix.student";
    public string Name => "FenvaTix";
    public string VersionString => $"{AppVersion.Major}.{AppVersion.Minor}.{Math.Max(AppVersion.Build, 0)}";
    public Version Version => AppVersion;
    public string BuildString => Math.Max(AppVersion.Revision, 1).ToString(CultureInfo.InvariantCulture);
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() => Output.Line("[system] app settings");
}

sealed class HostConnectivity : IConnectivity
{
    readonly string _network;

    public HostConnectivity(string network) => _network = network;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => _network switch
    {
        "none" => Array.Empty<ConnectionProfile>(),
        "cellular" => new[] { ConnectionProfile.Cellular },
        _ => new[] { ConnectionProfile.WiFi },
    };

    public NetworkAccess NetworkAccess => _network == "none" ? NetworkAccess.None : NetworkAccess.Internet;
#pragma warning disable CS0067 // the network does not change during a run
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
#pragma warning restore CS0067
}

/// <summary>Another app would open the address: it is printed as "[launcher] address".</summary>
sealed class HostLauncher : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Output.Line($"[launcher] {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Output.Line($"[launcher] file {request?.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>The device's position from FENVATIX_POSITION ("lat,lon"); without it, none.</summary>
sealed class HostGeolocation : IGeolocation
{
    readonly Location _position;

    public HostGeolocation(Location position) => _position = position;

    public bool IsListeningForeground { get; private set; }
    public bool IsEnabled => _position != null;
#pragma warning disable CS0067 // the position does not change during a run
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
#pragma warning restore CS0067

    Location Current() => _position == null ? null : new Location(_position.Latitude, _position.Longitude, DateTimeOffset.UtcNow) { Accuracy = 10 };

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
    {
        cancelToken.ThrowIfCancellationRequested();
        return Task.FromResult(Current());
    }

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
    {
        IsListeningForeground = true;
        return Task.FromResult(true);
    }

    public void StopListeningForeground() => IsListeningForeground = false;
}
