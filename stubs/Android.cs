// Stand-in for Android's API as the app calls it (Mono.Android, AndroidX.Core) and for the Resource
// class that Android's build makes, working on the device in Host.cs; the icon has an id and no art.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace SYDALIN.SMSOneClick.Mobile
{
    public class Resource
    {
        public class Mipmap { public const int appicon = 0x7f0d0000; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string SendSms = "android.permission.SEND_SMS", ReceiveSms = "android.permission.RECEIVE_SMS",
                ReadSms = "android.permission.READ_SMS", ReadPhoneState = "android.permission.READ_PHONE_STATE",
                ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS", PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.App
{
    public class ApplicationAttribute : Attribute { }

    public class ActivityAttribute : Attribute
    {
        public string? Theme;
        public bool MainLauncher, Exported;
        public LaunchMode LaunchMode;
        public ConfigChanges ConfigurationChanges;
    }

    public class ServiceAttribute : Attribute
    {
        public bool Exported;
        public ForegroundService ForegroundServiceType;
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; } = null!;
        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        /// <summary>
        /// This only starts the activity, so no result ever reaches OnActivityResult here, unlike
        /// Android.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        internal void Launch() { OnCreate(null); OnStart(); OnResume(); }
        internal void Back() { OnPause(); OnStop(); OnDestroy(); }
    }

    public abstract class Service : Context
    {
        internal int? ForegroundId;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder? OnBind(Intent? intent);
        public virtual void OnDestroy() { }
        public void StopSelf() => AndroidHost.StopService(GetType());
        public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) => StartForeground(id, notification);

        public void StartForeground(int id, Notification notification)
        {
            if ((int)Build.VERSION.SdkInt >= 26 && !AndroidHost.Channels.Contains(notification.ChannelId))
                throw new InvalidOperationException("Bad notification for startForeground: no channel " + notification.ChannelId);
            ForegroundId = id;
            Console.WriteLine($"[notification] shown {id}: {notification.Title} / {notification.Text}");
        }
    }

    public class Notification { internal string? ChannelId, Title, Text; }
    public class NotificationChannel(string id, string? name, NotificationImportance importance) { internal string Id => id; }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) => AndroidHost.Channels.Add(channel.Id);
    }

    public class PendingIntent { }
    public enum NotificationImportance { Low = 2 }
    public enum Result { Ok = -1 }
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    public enum StartCommandFlags { Retry = 2 }
}

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification", WifiService = "wifi";

        public string? PackageName => AndroidHost.PackageName;
        /// <summary>
        /// Any name but notification gives a new WifiManager here, while Android gives each service
        /// name its own manager.
        /// </summary>
        public object? GetSystemService(string name) => name == NotificationService ? new NotificationManager() : new Net.Wifi.WifiManager();
        public ComponentName? StartService(Intent service) => AndroidHost.StartService(service);
        public ComponentName? StartForegroundService(Intent service) => AndroidHost.StartService(service);
        public bool StopService(Intent name) => AndroidHost.StopService(name.Component!);
        public void StartActivity(Intent intent) => Console.WriteLine("[screen] " + intent.Action);
    }

    public class ComponentName { }

    public class Intent
    {
        internal readonly string? Action;
        internal readonly Type? Component;

        public Intent(string action) => Action = action;
        public Intent(Context packageContext, Type type) => Component = type;
        /// <summary>
        /// Extras and data are dropped here, while an Android intent keeps them.
        /// </summary>
        public Intent PutExtra(string name, string? value) => this;
        public Intent SetData(Net.Uri? data) => this;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum LaunchMode { SingleTop = 1 }
    public enum ForegroundService { TypeDataSync = 1 }
    public enum ConfigChanges { Orientation, ScreenLayout, UiMode, ScreenSize, SmallestScreenSize, Density }
}

namespace Android.OS
{
    public class Bundle { }
    public interface IBinder { }
    public enum BuildVersionCodes { }

    public static class Build
    {
        public static string? Manufacturer => "Google";
        public static string? Model => "Pixel 8";

        public static class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkInt; }
    }
}

namespace Android.Net
{
    public class Uri { public static Uri? Parse(string? uriString) => new(); }

    /// <summary>Addresses as ints, first byte lowest: 127.0.0.1, netmask 255.0.0.0.</summary>
    public class DhcpInfo { public int IpAddress = 0x0100007F, Netmask = 0xFF; }
}

namespace Android.Net.Wifi
{
    public class WifiManager { public DhcpInfo? DhcpInfo => new(); }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageDefaultAppsSettings = "android.settings.MANAGE_DEFAULT_APPS_SETTINGS",
            ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class Telephony
    {
        public static class Sms { public static string? GetDefaultSmsPackage(Context? context) => "com.android.messaging"; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Telephony
{
    /// <summary>The device's two SIMs, in slots 0 and 1.</summary>
    public class SubscriptionInfo(int slot, int id, string number)
    {
        internal static readonly SubscriptionInfo[] Sims = { new(0, 1, "0901000001"), new(1, 2, "0902000002") };

        public int SimSlotIndex => slot;
        public int SubscriptionId => id;
        public string? Number => (int)Build.VERSION.SdkInt < 26 || AndroidHost.Granted.Contains(Manifest.Permission.ReadPhoneNumbers) ? number : "";
    }

    public class SubscriptionManager
    {
        public static SubscriptionManager? From(Context? context) => new();
        public IList<SubscriptionInfo>? ActiveSubscriptionInfoList => AndroidHost.Enforce(Manifest.Permission.ReadPhoneState, SubscriptionInfo.Sims);
    }

    public class SmsManager(SubscriptionInfo sim)
    {
        public static SmsManager? GetSmsManagerForSubscriptionId(int subscriptionId) => new(SubscriptionInfo.Sims.First(s => s.SubscriptionId == subscriptionId));

        public IList<string>? DivideMessage(string? text) =>
            (text ?? "").Chunk(text?.Length > 160 ? 153 : 160).Select(part => new string(part)).ToList();

        public void SendMultipartTextMessage(string? destinationAddress, string? scAddress, IList<string>? parts, IList<PendingIntent>? sentIntents, IList<PendingIntent>? deliveryIntents)
        {
            AndroidHost.Enforce(Manifest.Permission.SendSms, this);
            if (string.IsNullOrEmpty(destinationAddress))
                throw new ArgumentException("Invalid destinationAddress");
            if (parts is not { Count: > 0 })
                throw new ArgumentException("Invalid message body");
            Console.WriteLine($"[sms] slot {sim.SimSlotIndex} to {destinationAddress} ({parts.Count} parts): {string.Concat(parts)}");
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            AndroidHost.Dialogs.Enqueue(() => AndroidHost.Answer(activity, permissions, requestCode));
    }

    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;
            public Builder SetContentTitle(string? title) => Set(() => notification.Title = title);
            public Builder SetContentText(string? text) => Set(() => notification.Text = text);
            /// <summary>
            /// The icon is dropped, so a notification without one passes here. Android refuses to
            /// start a foreground service whose notification has no valid small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Notification Build() => notification;

            Builder Set(Action set) { set(); return this; }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            AndroidHost.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}
