using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Application = Android.App.Application;
using Context = Android.Content.Context;
using Task = System.Threading.Tasks.Task;

namespace SYDALIN.SMSOneClick.Mobile.Platforms.Android
{
    /// <summary>
    /// The declared data-sync type must match the type passed to StartForeground on API 29 and
    /// above.
    /// </summary>
    [Service(Exported = false, ForegroundServiceType = ForegroundService.TypeDataSync)]
    public class MyForegroundService : Service
    {
        const int ServiceRunningNotificationId = 10000;
        const string ChannelId = "sms_one_click_fgs";

        private SmsHttpServer server;
        private bool started = false;

        public override void OnCreate()
        {
            base.OnCreate();
            CreateNotificationChannel();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // Kiểm tra POST_NOTIFICATIONS (API 33+)
                if ((int)Build.VERSION.SdkInt >= 33 &&
                    ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    StopSelf();
                    return StartCommandResult.NotSticky;
                }

                var notification = new NotificationCompat.Builder(this, ChannelId)
                    .SetContentTitle("App đang chạy")
                    .SetContentText("Dịch vụ nền đang hoạt động")
                    .SetSmallIcon(Resource.Mipmap.appicon)
                    .SetOngoing(true)
                    .Build();

                // The three-argument StartForeground overload needs API 29; older versions use the
                // type from the manifest.
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    StartForeground(ServiceRunningNotificationId, notification, ForegroundService.TypeDataSync);
                }
                else
                {
                    StartForeground(ServiceRunningNotificationId, notification);
                }


                // OnStartCommand runs again for every start request and every sticky restart, so
                // the flag makes sure only one server is started per service instance.
                if (!started)
                {
                    started = true;
                    if (server == null) server = new SmsHttpServer();
                    // Start runs on a pool thread so that OnStartCommand returns without waiting;
                    // if Start fails, the service stops itself.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            server.Start();
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(nameof(MyForegroundService), ex.ToString());
                            StopSelf();
                        }
                    });
                }

                // Sticky asks the system to recreate the service after it kills it.
                return StartCommandResult.Sticky;
            }
            catch (System.Exception ex)
            {
                Log.Error(nameof(MyForegroundService), ex.ToString());
                StopSelf();
                return StartCommandResult.NotSticky;
            }
        }

        public override IBinder OnBind(Intent intent) => null;

        public override void OnDestroy()
        {
            // Errors from Stop are ignored so teardown always completes; the reset fields let a
            // later start create a new server.
            try { server?.Stop(); } catch { }
            server = null;
            started = false;
            base.OnDestroy();
        }

        void CreateNotificationChannel()
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var channel = new NotificationChannel(
                    ChannelId, "Foreground Service",
                    NotificationImportance.Low);
                var mgr = (NotificationManager)GetSystemService(NotificationService);
                mgr.CreateNotificationChannel(channel);
            }
        }
    }
}
