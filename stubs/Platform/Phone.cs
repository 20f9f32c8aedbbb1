// The phone stand-in: the device runtime that Android gives a MAUI app, for a machine with no phone
// and no screen. It plays the UI thread, installs MAUI Essentials for this phone (files and
// preferences under a data folder, app and device info, connectivity, GPS, launcher, browser,
// clipboard, speech), grants runtime permissions, answers alerts from the caller's queued choices,
// gives the application, window and pages plain handlers, and prints what a user would see
// (pages, alerts, toasts, popups, notifications, opened files and addresses).
// The person or test holding the phone sets the GPS position, shows the camera a code, sets the
// finger, delivers an SMS and taps notifications.
// The data folder is the environment variable PHONE_DATA (default: ~/.cymetec-phone).
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Stubs;

public static partial class Phone
{
    static UiLoop ui;
    static readonly List<string> screen = new();
    static readonly ConcurrentQueue<object> answers = new();
    static readonly Dictionary<int, string> notifications = new();
    static TaskCompletionSource<string> ended = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public static string DataRoot { get; private set; }

    /// <summary>Everything the user has seen, oldest first, as "kind: text".</summary>
    public static IReadOnlyList<string> Screen { get { lock (screen) return screen.ToList(); } }

    public static event Action<string, string> Shown;

    /// <summary>The fingerprint: null none enrolled, true the finger is accepted, false it is not.</summary>
    public static bool? Finger { get; set; } = true;

    public static ZXing.Net.Maui.Controls.CameraBarcodeReaderView Camera { get; internal set; }

    public static bool SmsRetrieverStarted { get; internal set; }

    public static List<CommunityToolkit.Maui.Views.Popup> Popups { get; } = new();

    /// <summary>Ends when the app quits (Application.Quit or the process is killed).</summary>
    public static Task<string> Ended => ended.Task;

    public static IMauiContext Context { get; private set; }

    public static void Boot()
    {
        DataRoot = Environment.GetEnvironmentVariable("PHONE_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cymetec-phone");
        Directory.CreateDirectory(DataRoot);
        Finger = true;
        Position = null;
        if (ui != null)
        {
            Reset();
            return;
        }
        ui = new UiLoop();
        var dispatcher = new PhoneDispatcher(ui);
        DispatcherProvider.SetCurrent(new PhoneDispatcherProvider(dispatcher));
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new object[] { (Func<bool>)(() => ui.IsCurrent), (Action<Action>)(a => ui.Post(_ => a(), null)) });
        Essentials.Install();
        Permissions.Grant();
        DependencyService.Register<IFontNamedSizeService, PhoneFontSizes>();
        Reset();
    }

    /// <summary>The named font sizes of Android, in device-independent units.</summary>
    sealed class PhoneFontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 14,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };
    }

    /// <summary>A new life of the app: the screen, queued answers and notifications start empty.</summary>
    public static void Reset()
    {
        lock (screen) screen.Clear();
        answers.Clear();
        lock (notifications) notifications.Clear();
        Popups.Clear();
        Camera = null;
        shellShown = null;
        SmsRetrieverStarted = false;
        Android.App.Service.Reset();
        ((Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging)Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current).ClearHandlers();
        Essentials.TrackVersion();
        ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static void Show(string kind, string text)
    {
        lock (screen) screen.Add($"{kind}: {text}");
        if (Environment.GetEnvironmentVariable("PHONE_QUIET") == null)
            Console.WriteLine($"[phone] {kind}: {text}");
        Shown?.Invoke(kind, text);
    }

    public static void Log(string text) => Show("log", text);

    public static void Quit(string reason)
    {
        Show("app", "cerrada (" + reason + ")");
        ended.TrySetResult(reason);
    }

    public static Task OnUi(Action action) => OnUi(() => { action(); return Task.FromResult(0); });

    public static Task OnUi(Func<Task> action) => OnUi(async () => { await action(); return 0; });

    public static Task<T> OnUi<T>(Func<Task<T>> action)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        ui.Post(async _ =>
        {
            try { done.SetResult(await action()); }
            catch (Exception e) { done.SetException(e); }
        }, null);
        return done.Task;
    }

    // ---- alerts: the person answers with queued choices (true/false or a button's text)

    public static void Answer(object choice) => answers.Enqueue(choice);

    static object NextAnswer(object none) => answers.TryDequeue(out var a) ? a : none;

    internal static Task<bool> Alert(Page page, AlertArguments a)
    {
        Show("alerta", $"{a.Title} {a.Message} [{a.Accept}/{a.Cancel}]".Trim());
        var answer = a.Accept == null ? false : NextAnswer(false);
        return Task.FromResult(answer is bool b ? b : Equals(answer, a.Accept));
    }

    // ---- popups, camera, notifications, SMS

    internal static void OpenPopup(CommunityToolkit.Maui.Views.Popup popup)
    {
        Popups.Add(popup);
        Show("popup", popup.GetType().Name);
    }

    internal static void ClosePopup(CommunityToolkit.Maui.Views.Popup popup)
    {
        if (Popups.Remove(popup))
            Show("popup", popup.GetType().Name + " cerrado");
    }

    /// <summary>Holds a code in front of the camera; true when the camera read it.</summary>
    public static Task<bool> ShowToCamera(string code) => OnUi(() => Task.FromResult(Camera?.See(code) == true));

    internal static void Notify(int id, string text)
    {
        lock (notifications)
        {
            if (text == null ? !notifications.Remove(id) : notifications.TryGetValue(id, out var old) && old == text)
                return;
            if (text != null)
                notifications[id] = text;
        }
        Show("notificación", text ?? $"#{id} quitada");
    }

    /// <summary>The user taps a push notification that carries this data.</summary>
    public static Task TapNotification(string title, IDictionary<string, string> data) => OnUi(() =>
        ((Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging)Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current)
            .OnTapped(new Plugin.Firebase.CloudMessaging.FCMNotification(title, null, data)));

    /// <summary>
    /// An SMS arrives. While the app listens with the SMS Retriever, it goes to every receiver that
    /// the app declares for SMS_RETRIEVED ([BroadcastReceiver] with its [IntentFilter]).
    /// </summary>
    public static Task<bool> DeliverSms(string text)
    {
        Show("sms", text);
        if (!SmsRetrieverStarted)
            return Task.FromResult(false);
        const string action = Android.Gms.Auth.Api.Phone.SmsRetriever.SmsRetrievedAction;
        var extras = new Android.OS.Bundle();
        extras.Put(Android.Gms.Auth.Api.Phone.SmsRetriever.ExtraStatus, new Android.Gms.Common.Apis.Statuses(Android.Gms.Common.Apis.CommonStatusCodes.Success));
        extras.PutString(Android.Gms.Auth.Api.Phone.SmsRetriever.ExtraSmsMessage, text);
        var intent = new Android.Content.Intent(action) { Extras = extras };
        var targets = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
            .Where(t => typeof(Android.Content.BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
            .Select(t => (Android.Content.BroadcastReceiver)Activator.CreateInstance(t)).ToList();
        return OnUi(() =>
        {
            foreach (var r in targets)
                r.OnReceive(Android.App.Application.Context, intent);
            return Task.FromResult(targets.Count > 0);
        });
    }

    static IEnumerable<Type> SafeTypes(Assembly a)
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    // ---- the host: application, window and pages get plain handlers

    internal static void AttachApplication(IApplication application, IServiceProvider services)
    {
        Context = new MauiContext(new PhoneServices(services));
        var handler = new PlainElementHandler();
        handler.SetMauiContext(Context);
        ((Element)application).Handler = handler;
    }

    internal static Window OpenWindow(IApplication application)
    {
        var window = (Window)application.CreateWindow(new ActivationState(Context));
        var handler = new PlainElementHandler();
        handler.SetMauiContext(Context);
        window.Handler = handler;
        var shown = window.Page;
        window.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName != nameof(Window.Page) || window.Page == shown)
                return;
            shown?.SendDisappearing();
            shown = window.Page;
            Attach(shown);
            shown?.SendAppearing();
        };
        Attach(window.Page);
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        window.Page?.SendAppearing();
        return window;
    }

    /// <summary>The page the user sees now: the window's page, or the shell's current page.</summary>
    public static Page CurrentPage
    {
        get
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            return page is Shell shell ? shell.CurrentPage ?? shell : page;
        }
    }

    static void Attach(Page page)
    {
        if (page == null)
            return;
        SetHandler(page);
        AttachViews(page);
        if (page is Shell shell)
        {
            shell.PropertyChanged -= OnShellChanged;
            shell.PropertyChanged += OnShellChanged;
            ShowShellPage(shell);
        }
        else
            Show("página", page.GetType().Name);
    }

    static Page shellShown;

    static void OnShellChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Shell.CurrentState) || e.PropertyName == nameof(Shell.CurrentItem))
            ShowShellPage((Shell)sender);
    }

    /// <summary>The shell's current content gets its page, as the platform's renderer would make it, and appears.</summary>
    static void ShowShellPage(Shell shell)
    {
        var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
        var page = content == null ? null : ((IShellContentController)content).GetOrCreateContent();
        if (page == null || page == shellShown)
            return;
        SetHandler(page);
        AttachViews(page);
        shellShown?.SendDisappearing();
        shellShown = page;
        Show("página", page.GetType().Name + " " + shell.CurrentState?.Location);
        page.SendAppearing();
    }

    /// <summary>Handlers for what a page holds that works without a screen: its web views load their pages.</summary>
    static void AttachViews(Page page)
    {
        foreach (var web in page.GetVisualTreeDescendants().OfType<WebView>())
            if (web.Handler == null)
            {
                var handler = new PhoneWebViewHandler();
                handler.SetMauiContext(Context);
                web.Handler = handler;
            }
    }

    static void SetHandler(VisualElement element)
    {
        if (element.Handler != null)
            return;
        var handler = new PlainViewHandler();
        handler.SetMauiContext(Context);
        element.Handler = handler;
    }

    sealed class PlainElementHandler : ElementHandler<IElement, object>
    {
        public PlainElementHandler() : base(new PropertyMapper<IElement, PlainElementHandler>(),
            new CommandMapper<IElement, PlainElementHandler> { ["Terminate"] = (h, v, a) => Quit("Application.Quit") })
        {
        }

        protected override object CreatePlatformElement() => new();
    }

    static readonly HttpClient web = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>The user follows a link in the page that the web view shows.</summary>
    public static Task FollowLink(string url) => OnUi(() =>
    {
        var view = CurrentPage?.GetVisualTreeDescendants().OfType<WebView>().FirstOrDefault();
        if (view != null)
            _ = Browse(view, url, WebNavigationEvent.NewPage);
    });

    /// <summary>A web view loads an address: the page is asked first, then fetched and shown as text.</summary>
    static async Task Browse(WebView view, string url, WebNavigationEvent evento)
    {
        if (string.IsNullOrEmpty(url) || ((IWebView)view).Navigating(evento, url))
            return;
        var result = WebNavigationResult.Success;
        try
        {
            var html = await web.GetStringAsync(url);
            Show("web", url + " " + System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " ").Trim());
        }
        catch (Exception e)
        {
            result = WebNavigationResult.Failure;
            Show("web", url + " error: " + e.Message);
        }
        ((IWebView)view).Navigated(evento, url, result);
    }

    sealed class PhoneWebViewHandler : ViewHandler<IWebView, object>
    {
        public PhoneWebViewHandler() : base(
            new PropertyMapper<IWebView, PhoneWebViewHandler> { [nameof(IWebView.Source)] = (h, v) => h.Load(v, WebNavigationEvent.NewPage) },
            new CommandMapper<IWebView, PhoneWebViewHandler> { [nameof(IWebView.Reload)] = (h, v, a) => h.Load(v, WebNavigationEvent.Refresh) })
        {
        }

        string url;

        // A reload loads again the page last shown, as a browser does.
        void Load(IWebView view, WebNavigationEvent evento)
        {
            var nueva = (((WebView)view).Source as UrlWebViewSource)?.Url;
            if (nueva == null && evento != WebNavigationEvent.Refresh)
                return;
            url = nueva ?? url;
            _ = Browse((WebView)view, url, evento);
        }

        protected override object CreatePlatformView() => new();
    }

    sealed class PlainViewHandler : ViewHandler<IView, object>
    {
        public PlainViewHandler() : base(new PropertyMapper<IView, PlainViewHandler>())
        {
        }

        protected override object CreatePlatformView() => new();
    }

    /// <summary>The app's services, plus the alert delegates that MAUI asks the platform for.</summary>
    sealed class PhoneServices(IServiceProvider inner) : IServiceProvider, IKeyedServiceProvider
    {
        public object GetService(Type serviceType) => inner.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) =>
                (Func<Page, AlertArguments, Task<bool>>)Alert,
            _ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
        };

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} {serviceKey}");
    }

    // ---- the UI thread

    sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new();
        readonly Thread thread;

        public UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Show("error", e.ToString()); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class PhoneDispatcher(UiLoop loop) : IDispatcher
    {
        public bool IsDispatchRequired => !loop.IsCurrent;

        public bool Dispatch(Action action)
        {
            loop.Post(_ => action(), null);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new PhoneTimer(this);
    }

    sealed class PhoneTimer(PhoneDispatcher dispatcher) : IDispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => dispatcher.Dispatch(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class PhoneDispatcherProvider(IDispatcher dispatcher) : IDispatcherProvider
    {
        public IDispatcher GetForCurrentThread() => dispatcher;
    }
}
