using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace SYDALIN.SMSOneClick.Mobile
{
    /// <summary>
    /// A runtime permission asked through the current activity under its own request code;
    /// MainActivity hands every result to OnRequestPermissionsResult.
    /// </summary>
    public abstract class AppPermission(int requestCode, params string[] required) : Permissions.BasePermission
    {
        static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> pending = new();

        public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status());

        public override Task<PermissionStatus> RequestAsync()
        {
            if (Status() == PermissionStatus.Granted)
                return Task.FromResult(PermissionStatus.Granted);
            var request = pending[requestCode] = new TaskCompletionSource<PermissionStatus>();
            ActivityCompat.RequestPermissions(ActivityStateManager.Default.GetCurrentActivity()!, required, requestCode);
            return request.Task;
        }

        /// <summary>Completes the request asked under this code; other codes are ignored.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (pending.Remove(requestCode, out var request))
                request.SetResult(grantResults.All(g => g == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public override void EnsureDeclared() { }

        public override bool ShouldShowRationale() => false;

        PermissionStatus Status() =>
            required.All(p => ContextCompat.CheckSelfPermission(Android.App.Application.Context, p) == Permission.Granted)
                ? PermissionStatus.Granted : PermissionStatus.Denied;
    }

    public class SmsAndPhonePermission() : AppPermission(3001, Android.Manifest.Permission.SendSms, Android.Manifest.Permission.ReadPhoneState);

    /// <summary>READ_PHONE_NUMBERS exists only from API 26; below that nothing is asked.</summary>
    public class ReadPhoneNumberPermission()
        : AppPermission(3002, (int)Build.VERSION.SdkInt >= 26 ? [Android.Manifest.Permission.ReadPhoneNumbers] : []);
}
