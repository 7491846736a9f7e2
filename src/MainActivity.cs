using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using SYDALIN.SMSOneClick.Mobile.Platforms.Android;

namespace SYDALIN.SMSOneClick.Mobile
{
    /// <summary>
    /// SingleTop keeps a relaunch from stacking a second copy of this activity; the listed
    /// configuration changes are handled in place, so a rotation does not rerun OnCreate and the
    /// startup flow.
    /// </summary>
    [Android.App.Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    Exported = true,
    LaunchMode = LaunchMode.SingleTop,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density
    )]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Request codes keep the permission result apart from the default-SMS role result; they
        /// must differ from each other.
        /// </summary>
        const int ReqPerms = 1001;
        const int ReqRole = 2001;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            EnsureStartupFlow();
        }

        void EnsureStartupFlow()
        {
            // READ_PHONE_NUMBERS exists only from API 26 and POST_NOTIFICATIONS only from API 33,
            // so both are added conditionally instead of listed here.
            var need = new List<string> {
            Android.Manifest.Permission.SendSms,
            Android.Manifest.Permission.ReceiveSms,
            Android.Manifest.Permission.ReadSms,
            Android.Manifest.Permission.ReadPhoneState,
        };

            if ((int)Build.VERSION.SdkInt >= 26)
                need.Add(Android.Manifest.Permission.ReadPhoneNumbers);

            if ((int)Build.VERSION.SdkInt >= 33)
                need.Add(Android.Manifest.Permission.PostNotifications);

            // Only permissions not yet granted are requested; when the list is empty the service
            // starts at once.
            var missing = need.FindAll(p => ContextCompat.CheckSelfPermission(this, p) != Permission.Granted);
            if (missing.Count > 0)
            {
                ActivityCompat.RequestPermissions(this, missing.ToArray(), ReqPerms);
                // The service must not start before the grant; the permission result calls this
                // method again, which either asks again or starts it.
                return;
            }

            // ⚠️ BẬT FOREGROUND SERVICE SAU KHI CẤP QUYỀN
            StartMyFgsSafely();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Every permission result reaches these handlers too, so each one has to ignore
            // request codes that are not its own.
            ReadPhoneNumberPermission.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            SmsAndPhonePermission.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // A result that grants something asks again for the rest; one that grants nothing ends
            // the prompts, as a permission denied for good is answered at once.
            if (requestCode == ReqPerms && grantResults.Contains(Permission.Granted))
            {
                // QUAN TRỌNG: RE-CHECK LẠI SAU KHI NGƯỜI DÙNG ĐỒNG Ý TỪNG PERM
                EnsureStartupFlow();
            }
        }

        void OpenDefaultSmsSettingsFallback()
        {
            try
            {
                // Some devices have no screen for this action and throw; the catch opens this
                // app's details page instead.
                StartActivity(new Intent(Settings.ActionManageDefaultAppsSettings));
            }
            catch
            {
                var intent = new Intent(Settings.ActionApplicationDetailsSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Only ReqRole results are handled here; other request codes pass through to the base
        /// class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // SAU KHI USER CHỌN DIALOG XONG -> KIỂM TRA LẠI DEFAULT SMS
            if (requestCode == ReqRole)
            {
                if (!IsDefaultSmsApp(this))
                {
                    // KHÔNG PHẢI DEFAULT -> HỖ TRỢ USER MỞ CÀI ĐẶT
                    OpenDefaultSmsSettingsFallback();
                }

                // dù được hay không, vẫn bật service
                StartMyFgsSafely();
            }
        }

        static bool IsDefaultSmsApp(Context ctx)
        {
            return Telephony.Sms.GetDefaultSmsPackage(ctx) == ctx.PackageName;
        }

        static void RequestDefaultSmsRole(Activity a)
        {
            // From API 29 the SMS role goes through the role request intent; on older versions, or
            // when that launch throws, the legacy change-default intent is used.
            if ((int)Build.VERSION.SdkInt >= 29)
            {
                try
                {
                    var intent = new Intent("android.app.role.action.REQUEST_ROLE");
                    intent.PutExtra("android.app.role.extra.ROLE_NAME", "android.app.role.SMS");
                    a.StartActivityForResult(intent, ReqRole);
                    return;
                }
                catch { /* fallback */ }
            }

            // The legacy dialog opens only when this app is not already the default.
            if (Telephony.Sms.GetDefaultSmsPackage(a) != a.PackageName)
            {
                var intent = new Intent("android.provider.Telephony.ACTION_CHANGE_DEFAULT");
                intent.PutExtra("package", a.PackageName);
                a.StartActivityForResult(intent, ReqRole);
            }
        }

        void StartMyFgsSafely()
        {
            CreateNotificationChannelIfNeeded();
            var serviceIntent = new Intent(this, typeof(MyForegroundService));

            // From API 26 a background start needs StartForegroundService, and the service then
            // has to call StartForeground quickly or the system stops the app.
            if ((int)Build.VERSION.SdkInt >= 26)
                StartForegroundService(serviceIntent);
            else
                StartService(serviceIntent);
        }

        void CreateNotificationChannelIfNeeded()
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // The channel id must equal ChannelId in MyForegroundService; creating an existing
                // channel again does nothing.
                var channel = new NotificationChannel(
                    "sms_one_click_fgs", "Running",
                    NotificationImportance.Low);
                var mgr = (NotificationManager)GetSystemService(NotificationService);
                mgr?.CreateNotificationChannel(channel);
            }
        }
    }
}
