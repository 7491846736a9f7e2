// Stand-in for the Android device that hosts the app: the start, the main thread's loop, the screen
// and taps on standard output and input, permission dialogs, services, and the device's settings.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Application = Android.App.Application;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }

    public static class AndroidHost
    {
        static readonly XElement manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        static readonly Dictionary<Type, Service> services = new();
        static int dialogsToDeny = Setting("ANDROID_DENY_DIALOGS", 0), startId;
        static Activity activity = null!;
        static string screen = "";
        internal static readonly int SdkInt = Setting("ANDROID_SDK_INT", 34);
        internal static readonly string? PackageName = (string?)manifest.Attribute("package");
        internal static readonly HashSet<string?> Granted = new(), Channels = new();
        internal static readonly Queue<Action> Dialogs = new();
        internal static readonly MainLoop Loop = new();

        public static void Main()
        {
            // The main thread's loop is there before the app: building the MauiApp hands it to MainThread.
            SynchronizationContext.SetSynchronizationContext(Loop);
            DispatcherProvider.SetCurrent(Loop);
            var types = typeof(AndroidHost).Assembly.GetTypes();
            var app = (Application)Activator.CreateInstance(types.Single(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
            Application.Context = app;
            app.OnCreate();
            activity = (Activity)Activator.CreateInstance(types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))!;
            activity.Launch();
            new Thread(() =>
            {
                for (string? line; (line = Console.ReadLine()) != null;)
                    Loop.Post(Input, line.Trim());
            }) { IsBackground = true }.Start();
            while (true)
            {
                // When the queue is empty, the next dialog is answered, else the screen is printed.
                if (Loop.Queue.TryTake(out var work))
                    work();
                else if (Dialogs.TryDequeue(out var dialog))
                    dialog();
                else
                {
                    Print();
                    Loop.Queue.Take()();
                }
            }
        }

        static int Setting(string name, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(name), out var value) ? value : fallback;

        internal static T Enforce<T>(string permission, T value) =>
            Granted.Contains(permission) ? value : throw new SecurityException("Permission denial: requires " + permission);

        /// <summary>Dialogs are denied while the deny count lasts, undeclared permissions always.</summary>
        internal static void Answer(Activity activity, string[] permissions, int requestCode)
        {
            var asked = permissions.Where(p => !Granted.Contains(p)).ToList();
            var deny = asked.Count > 0 && dialogsToDeny-- > 0;
            Granted.UnionWith(asked.Where(p => !deny && manifest.Elements("uses-permission").Any(e => e.FirstAttribute?.Value == p)));
            if (asked.Count > 0)
                Console.WriteLine("[dialog] " + string.Join(", ", asked.Select(p => $"{p} {(Granted.Contains(p) ? "allowed" : "denied")}")));
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
        }

        internal static ComponentName? StartService(Intent intent)
        {
            var type = intent.Component!;
            Loop.Post(_ =>
            {
                if (!services.TryGetValue(type, out var service))
                {
                    services[type] = service = (Service)Activator.CreateInstance(type)!;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, default, ++startId);
            }, null);
            return new ComponentName();
        }

        internal static bool StopService(Type type)
        {
            if (!services.Remove(type, out var service))
                return false;
            service.OnDestroy();
            if (service.ForegroundId != null)
                Console.WriteLine($"[notification] removed {service.ForegroundId}");
            return true;
        }

        static IEnumerable<Element> Views(Element? view) => view == null ? [] :
            ((IVisualTreeElement)view).GetVisualChildren().OfType<Element>().SelectMany(Views).Prepend(view);

        static IEnumerable<Element> Page => Views(Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page);

        static void Input(object? line)
        {
            if (line is "back")
            {
                activity.Back();
                // Back ends the process here, while on Android the process can outlive the
                // activity.
                Environment.Exit(0);
            }
            foreach (var button in Page.OfType<Button>().Where(b => b.Text == (string?)line && b.IsEnabled).ToList())
                button.SendClicked();
        }

        static void Print()
        {
            var text = string.Join("\n", Page.Select(view => view switch
            {
                Label label => $"{label.TextColor?.ToArgbHex()} {label.Text}",
                Button button => $"[{button.Text}]",
                _ => null,
            }).OfType<string>());
            if (text != screen)
                Console.WriteLine($"--- screen ---\n{screen = text}\n---");
        }
    }

    sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly Thread thread = Thread.CurrentThread;
        internal readonly BlockingCollection<Action> Queue = new();

        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public override void Post(SendOrPostCallback callback, object? state) => Queue.Add(() => callback(state));
        public bool Dispatch(Action action) => Queue.TryAdd(action);
        /// <summary>
        /// Delayed work and timers throw here, where MAUI's dispatcher schedules them.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
    }
}
