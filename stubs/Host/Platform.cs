// Stand-in for the Android platform that hosts the app: it does the host's part and no more. It sets
// Device.PlatformServices (reporting "Android") and Device.Info, registers the system resources, the
// properties store (a JSON file in the local application data folder) and the platform's
// DependencyService parts (IUSBSerial: no USB device attached; IToastNotificator: prints the toast),
// runs the app's main thread, enables and shows the current page, and keeps the alerts, action
// sheets and prompts the pages raise until they are answered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Phoneword;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Platform
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;
        static readonly object dialogLock = new object();

        /// <summary>Alerts, action sheets and prompts waiting for an answer, oldest first.</summary>
        public static readonly List<object> Dialogs = new List<object>();

        /// <summary>Written to by everything the platform shows besides the pages (toasts, dialogs).</summary>
        public static TextWriter Log = Console.Out;

        public static string PropertiesPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "properties.json");

        public static void Init()
        {
            if (mainThread != null) return;
            mainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainContext());
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    // An exception from a posted action is written to Log, and the loop goes on
                    // with the next action. On Android, an unhandled exception on the UI thread
                    // ends the app.
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("UNHANDLED " + e.GetType().Name + ": " + e.Message);
                        Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                    }
                }
            }) { IsBackground = true, Name = "Main" };
            mainThread.Start();
            Run(() =>
            {
                Device.PlatformServices = new PlatformServices();
                Device.Info = new TabletInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IDeserializer, PropertiesStore>();
                DependencyService.Register<IUSBSerial, NoUsbDevice>();
                DependencyService.Register<IToastNotificator, ConsoleToast>();
                // On Android, DisplayAlert, DisplayActionSheet and DisplayPromptAsync show a
                // dialog on screen. Here the arguments wait in Dialogs, and the page's awaited
                // task stays open until Answer sets its result.
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, (p, a) => AddDialog(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName, (p, a) => AddDialog(a));
                MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Platform), Page.PromptSignalName, (p, a) => AddDialog(a));
            });
        }

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static void Post(Action action) => queue.Add(action);

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
            return result;
        }

        /// <summary>Runs an async step on the main thread and waits until it has finished.</summary>
        public static void RunAsync(Func<Task> func)
        {
            Task task = Run(func);
            task.GetAwaiter().GetResult();
        }

        /// <summary>Creates the app, starts it and shows its main page, as the platform does.</summary>
        public static Application Start(Func<Application> create)
        {
            return Run(() =>
            {
                Application app = create();
                app.SendStart();
                Show(app.MainPage);
                var nav = app.MainPage as NavigationPage;
                if (nav != null)
                {
                    nav.Pushed += (s, e) => { Hide(e.Page.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()); Show(e.Page); };
                    nav.Popped += (s, e) => { Hide(e.Page); Show(nav.CurrentPage); };
                }
                return app;
            });
        }

        /// <summary>The page on screen: the top of the navigation stack.</summary>
        public static Page CurrentPage
        {
            get
            {
                Page page = Application.Current?.MainPage;
                while (page is NavigationPage nav) page = nav.CurrentPage;
                return page;
            }
        }

        static void Show(Page page)
        {
            if (page == null) return;
            page.IsPlatformEnabled = true;
            if (page is NavigationPage nav) nav.CurrentPage.IsPlatformEnabled = true;
            Log.WriteLine("PAGE " + ((page as NavigationPage)?.CurrentPage ?? page).GetType().Name);
            page.SendAppearing();
        }

        static void Hide(Page page)
        {
            page?.SendDisappearing();
        }

        static void AddDialog(object dialog)
        {
            lock (dialogLock) Dialogs.Add(dialog);
            Log.WriteLine(Describe(dialog));
        }

        public static string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments a: return "ALERT " + a.Title + ": " + a.Message + " [" + string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b != null)) + "]";
                case ActionSheetArguments s: return "ACTION SHEET " + s.Title + ": [" + string.Join("/", s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null)) + "]";
                case PromptArguments p: return "PROMPT " + p.Title + ": " + p.Message + " [" + p.Accept + "/" + p.Cancel + "]";
            }
            return dialog.ToString();
        }

        /// <summary>
        /// Answers the oldest waiting dialog: an alert with its button's text, an action sheet with
        /// the chosen button, a prompt with the text typed (its Cancel text cancels it).
        /// </summary>
        public static void Answer(string text)
        {
            object dialog;
            lock (dialogLock)
            {
                if (Dialogs.Count == 0) throw new InvalidOperationException("No dialog is waiting.");
                dialog = Dialogs[0];
                Dialogs.RemoveAt(0);
            }
            Run(() =>
            {
                switch (dialog)
                {
                    case AlertArguments a: a.SetResult(text == a.Accept); break;
                    case ActionSheetArguments s: s.SetResult(text); break;
                    case PromptArguments p: p.SetResult(text == p.Cancel ? null : text); break;
                }
            });
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light, where Android follows the system's dark-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Post(action);

            public Ticker CreateTicker() => new TimerTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (MD5 md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 20;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);

            /// <summary>
            /// Throws, where Android returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Only logs the URI, where Android starts an activity to open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Log.WriteLine("OPEN " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Post(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication() => Environment.Exit(0);

            /// <summary>No renderer measures here: a view asks for a line of text's size.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 200), Math.Min(heightConstraint, 40)));
        }

        class TimerTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>A 10-inch tablet in landscape.</summary>
        class TabletInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed to a 2560×1600 landscape tablet at scale 2, which is 1280×800 units. On
            /// Android, Device.Info reports the real display.
            /// </summary>
            public override Size PixelScreenSize => new Size(2560, 1600);
            public override Size ScaledScreenSize => new Size(1280, 800);
            public override double ScalingFactor => 2;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, unlike Android, whose provider fills it with the Device.Styles
            /// entries such as TitleStyle.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PropertiesStore : IDeserializer
        {
            /// <summary>
            /// Properties come back from a JSON file, so Json.NET returns a whole number as long, a
            /// fraction as double and a JSON object as JObject. Android's store gives back the
            /// types that were saved.
            /// </summary>
            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = File.Exists(PropertiesPath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesPath))
                    : new Dictionary<string, object>();
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath));
                File.WriteAllText(PropertiesPath, JsonConvert.SerializeObject(properties, Formatting.Indented));
                return Task.CompletedTask;
            }
        }

        class NoUsbDevice : IUSBSerial
        {
            public Task Connect() => Task.CompletedTask;
            public bool IsConnected() => false;
            public void Disconnect() { }
            public void Send(byte[] data) => throw new InvalidOperationException("No USB device attached.");
            public byte[] Receive() => throw new InvalidOperationException("No USB device attached.");
            public void ClearBuffer() => throw new InvalidOperationException("No USB device attached.");
        }

        class ConsoleToast : IToastNotificator
        {
            public Task Notify(NotificationOptions options)
            {
                // Prints the toast to Log instead of showing it on screen as the plugin does on
                // Android.
                Log.WriteLine("TOAST " + options.Title + ": " + options.Description);
                return Task.CompletedTask;
            }
        }
    }
}
