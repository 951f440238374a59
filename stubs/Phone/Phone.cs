// Stand-in for the phone and its Android platform head (no phone here): it gives the shared code what a
// Xamarin.Forms platform gives it (a main thread, timers, a ticker, alerts, Appearing/Disappearing, the
// app's platform services), creates App, starts it and prints what it shows, one line each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belvaLio;
using belvaLio.Common;
using belvaLio.Models;
using belvaLio.Services;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Segments = SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;

namespace Phone
{
    public static class Phone
    {
        public const string DefaultUrl = "http://127.0.0.1:443/fleet/api/";

        // The answer the user gives to an alert with two buttons: the accept button unless a test says otherwise.
        public static bool AcceptAlerts = true;

        static MainThread main;
        static readonly List<string> lines = new List<string>();
        static List<Page> visible = new List<Page>();
        static readonly HashSet<object> hooked = new HashSet<object>();
        static bool rendering, dirty;

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : DefaultUrl);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { Invoke(() => Touch(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries))); }
                catch (Exception ex) { Console.WriteLine("[phone] " + ex.Message); }
            }
        }

        // What the user does on the screen, one line of standard input each: "tap <name> [n]" (the n-th view
        // of that x:Name, else of that type), "type <name> <text>", "enter <name>", "pick <list or segments> <n>",
        // "scroll <list>" (to its end), "drag <map>", "pin <map> <label>", "menu", "back"; and what reaches the
        // phone: "network on|off", "push <title> <message>".
        static void Touch(string[] words)
        {
            if (words.Length == 0)
                return;
            var view = words.Length > 1 && words[0] != "network" && words[0] != "push" ? Named(words[1], words[0] == "tap" && words.Length > 2 ? int.Parse(words[2]) : 0) : null;
            switch (words[0])
            {
                case "tap" when view is Button button: button.SendClicked(); break;
                case "tap" when view is ImageButton image: ((IButtonController)image).SendClicked(); break;
                case "tap" when view is MenuItem item: ((IMenuItemController)item).Activate(); break;
                case "tap" when view is View tapped: tapped.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tapped); break;
                case "type" when view is DatePicker date: date.Date = DateTime.Parse(words[2]); break;
                case "type": view.GetType().GetProperty("Text").SetValue(view, words.Length > 2 ? words[2] : ""); break;
                case "enter": ((Entry)view).SendCompleted(); break;
                case "pick" when view is ListView list: list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(int.Parse(words[2])); break;
                case "pick" when view is ScrollView items:
                    var row = ((Layout<View>)items.Content).Children[int.Parse(words[2])];
                    row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row);
                    break;
                case "pick" when view is Segments segments: segments.SelectedSegment = int.Parse(words[2]); break;
                case "scroll" when view is ScrollView scroll: ((IScrollViewController)scroll).SetScrolledPosition(0, scroll.ContentSize.Height - scroll.Height); break;
                case "drag" when view is Map map: map.SendCameraMoveStarted(true); break;
                case "pin" when view is Map pins: pins.SendPinClicked(pins.Pins.First(p => p.Label == words[2])); break;
                case "network": Network(words[1] == "on"); break;
                case "push": MessagingCenter.Send(new Notification { Title = words[1], Message = words.ElementAtOrDefault(2) }, "NotificationData"); break;
                case "menu": var menu = (FlyoutPage)Application.Current.MainPage; menu.IsPresented = !menu.IsPresented; break;
                case "back": ((FlyoutPage)Application.Current.MainPage).Detail.Navigation.PopAsync(); break;
                default: Console.WriteLine("[phone] can't " + string.Join(" ", words)); break;
            }
        }

        // Switches the phone's network off or on.
        public static void Network(bool on) => ((ConnectivityImplementation)CrossConnectivity.Current).SetConnected(on);

        // The n-th element of that x:Name (else of that type) on the popups and the shown pages, the menu before
        // the detail.
        static Element Named(string name, int n)
        {
            var found = new List<Element>();
            var typed = new List<Element>();
            void Walk(Element element)
            {
                if (element.StyleId == name)
                    found.Add(element);
                if (element.GetType().Name == name)
                    typed.Add(element);
                if (element is Page page)
                    found.AddRange(page.ToolbarItems.Where(t => t.StyleId == name));
                foreach (var child in ((IElementController)element).LogicalChildren)
                    if (!(child is Page))
                        Walk(child);
            }
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse())
                Walk(popup);
            foreach (var page in visible.OfType<ContentPage>())
                Walk(page);
            return (found.Count > 0 ? found : typed).ElementAtOrDefault(n) ?? throw new ArgumentException("no " + name + " on the screen");
        }

        // Points the app at the web service, creates App as the platform head does and starts it.
        public static App Start(string url = DefaultUrl)
        {
            if (main == null)
                Setup();
            ServiceConstants.mainURL = url + "index.php?admin";
            ServiceConstants.RemoteHost = new Uri(url).Host;
            ServiceConstants.userphotoURL = new Uri(new Uri(url), "../uploads/business_unit_image/").ToString();
            var app = Invoke(() =>
            {
                var created = new App();
                created.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage) && Application.Current == created)
                        Render();
                };
                Render();
                created.SendStart();
                return created;
            });
            main.Post(_ => MessagingCenter.Send("push-" + Identifier(), "PushToken"), null);
            return app;
        }

        public static IReadOnlyList<string> Lines
        {
            get { lock (lines) return lines.ToList(); }
        }

        public static void ClearLines()
        {
            lock (lines) lines.Clear();
        }

        // Runs the function on the main thread and waits for it.
        public static T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == main.Thread)
                return function();
            var done = new TaskCompletionSource<T>();
            main.Post(_ =>
            {
                try { done.SetResult(function()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action)
        {
            Invoke(() => { action(); return true; });
        }

        // Waits until the condition, checked on the main thread, holds.
        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Not seen; the phone printed:\n" + string.Join("\n", Lines));
                Thread.Sleep(50);
            }
        }

        public static void WaitForLine(string text, int milliseconds = 15000)
        {
            WaitFor(() => Lines.Any(l => l.Contains(text)), milliseconds);
        }

        static void Setup()
        {
            Console.SetOut(TextWriter.Synchronized(new Screen(Console.Out)));
            main = new MainThread();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IUserInterface>(new UserInterface());
            DependencyService.RegisterSingleton<IDevice>(new PhoneDevice());
            MessagingCenter.Subscribe<Page, AlertArguments>(main, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message);
                // No dialog is drawn in this stub. The alert is answered at once, with accept only
                // if it has an accept button and AcceptAlerts is true, while a phone waits for the
                // user's tap.
                alert.SetResult(alert.Accept != null && AcceptAlerts);
            });
        }

        // What a renderer does when the shown pages change: enables the new ones and raises Appearing
        // and Disappearing.
        static void Render()
        {
            if (rendering)
            {
                dirty = true;
                return;
            }
            rendering = true;
            try
            {
                do
                {
                    dirty = false;
                    var now = new List<Page>();
                    Collect(Application.Current?.MainPage, now);
                    var gone = visible.Where(p => !now.Contains(p)).Reverse().ToList();
                    var shown = now.Where(p => !visible.Contains(p)).ToList();
                    visible = now;
                    foreach (var page in gone)
                        page.SendDisappearing();
                    foreach (var page in shown)
                    {
                        page.IsPlatformEnabled = true;
                        if (!(page is NavigationPage))
                            Console.WriteLine("[page] " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title));
                    }
                    foreach (var page in shown)
                        page.SendAppearing();
                } while (dirty);
            }
            finally
            {
                rendering = false;
            }
        }

        static void Collect(Page page, List<Page> into)
        {
            if (page == null)
                return;
            into.Add(page);
            if (hooked.Add(page))
            {
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.IsPresented))
                        Render();
                };
                if (page is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => Render();
                    navigation.Popped += (s, e) => Render();
                    navigation.PoppedToRoot += (s, e) => Render();
                }
            }
            if (page is FlyoutPage masterDetail)
            {
                if (masterDetail.IsPresented)
                    Collect(masterDetail.Flyout, into);
                Collect(masterDetail.Detail, into);
            }
            else if (page is NavigationPage navigationPage)
            {
                Collect(navigationPage.CurrentPage, into);
            }
        }

        static string Identifier()
        {
            var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            return string.IsNullOrEmpty(id) ? Environment.MachineName : id;
        }

        // The UI thread: one queue of work, with a SynchronizationContext so that continuations come back to it.
        class MainThread : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public MainThread()
            {
                Thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var work in queue.GetConsumingEnumerable())
                    {
                        try { work(); }
                        catch (Exception ex) { Console.WriteLine("[exception] " + ex); }
                    }
                }) { IsBackground = true, Name = "main" };
                Thread.Start();
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                queue.Add(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                Invoke(() => callback(state));
            }
        }

        class PlatformServices : IPlatformServices
        {
            static readonly HashSet<Timer> timers = new HashSet<Timer>();

            public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light in this stub, while a phone reports the theme chosen in its system
            /// settings.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);
            public Ticker CreateTicker() => new PhoneTicker();
            public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Every native view measures 100 by 40 here, whatever its content or constraints,
            /// while a platform renderer measures the real control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
            /// <summary>
            /// The link is only printed here, while on a phone Device.OpenUri hands it to another
            /// app, such as the browser.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[uri] " + uri);
            public void QuitApplication() => Console.WriteLine("[quit]");

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            // Device.StartTimer: the callback runs on the main thread every interval until it returns false.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => main.Post(__ =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (timers) timers.Remove(timer);
                }, null));
                lock (timers) timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        // Drives animations at 60 frames a second on the main thread.
        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                // Frames come from a 16 ms timer here, not from the display's refresh as on a
                // phone.
                timer = new Timer(_ => main.Post(__ => SendSignals(), null), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class ScreenInfo : DeviceInfo
        {
            /// <summary>
            /// The screen is a fixed 1080 by 1920 pixels at scale 3, which is 360 by 640 units,
            /// while a device reports its own size and density.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This stub returns an empty dictionary, so the Device.Styles entries a platform
            /// supplies, such as TitleStyle and BodyStyle, are missing.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class UserInterface : IUserInterface
        {
            public void SetStatusBarVisibility(bool visibility) { }
            public void SetStatusBar(Color color, bool darkStatusBarTint) { }
        }

        class PhoneDevice : IDevice
        {
            public string GetIdentifier() => Identifier();
        }

        // The app's own storage (image cache) in a folder of the temp directory.
        class AppStorage : IIsolatedStorageFile
        {
            /// <summary>
            /// Files go under one fixed folder of the temp directory, so they stay from one run to
            /// the next. A phone keeps them in the app's private storage instead.
            /// </summary>
            static readonly string root = Path.Combine(Path.GetTempPath(), "belvaLio-phone");

            static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        // The screen: every line printed goes to the console and is kept for the tests.
        class Screen : TextWriter
        {
            readonly TextWriter console;
            readonly StringBuilder line = new StringBuilder();

            public Screen(TextWriter console) { this.console = console; }

            public override Encoding Encoding => console.Encoding;

            public override void Write(char value)
            {
                if (value == '\r')
                    return;
                if (value != '\n')
                {
                    line.Append(value);
                    return;
                }
                lock (lines) lines.Add(line.ToString());
                console.WriteLine(line.ToString());
                console.Flush();
                line.Clear();
            }
        }
    }
}
