using System.Net;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Telephony;
using SYDALIN.SMSOneClick.Mobile.Platforms.Android;
using Application = Android.App.Application;

namespace SYDALIN.SMSOneClick.Mobile
{
    public static class ForegroundServiceHelper
    {
        public static void StartForegroundService()
        {
            var intent = new Intent(Application.Context, typeof(MyForegroundService));
            // StartForegroundService exists only from API 26; older devices start the service with
            // StartService.
            if ((int)Build.VERSION.SdkInt >= 26)
                Application.Context.StartForegroundService(intent);
            else
                Application.Context.StartService(intent);
        }

        public static void StopForegroundService() =>
            Application.Context.StopService(new Intent(Application.Context, typeof(MyForegroundService)));
    }

    /// <summary>The Wi-Fi addresses, which WifiManager gives as ints, first byte lowest.</summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// The uint cast keeps a last byte of 128 or more from making a negative long, which
        /// IPAddress rejects.
        /// </summary>
        public static string GetLocalIPv4() => new IPAddress((uint)Dhcp().IpAddress).ToString();

        public static IPAddress GetBroadcastAddress()
        {
            var dhcp = Dhcp();
            return new IPAddress((uint)(dhcp.IpAddress & dhcp.Netmask | ~dhcp.Netmask));
        }

        static DhcpInfo Dhcp() => ((WifiManager)Application.Context.GetSystemService(Context.WifiService)!).DhcpInfo!;
    }

    public static class SimInfoHelper
    {
        public static IList<SubscriptionInfo> GetActiveSims() =>
            SubscriptionManager.From(Application.Context)?.ActiveSubscriptionInfoList ?? new List<SubscriptionInfo>();

        /// <summary>The zero-based slot index of each active SIM.</summary>
        public static List<int> GetSimSlots() => GetActiveSims().Select(s => s.SimSlotIndex).ToList();
    }

    public static class DeviceInfoHelper
    {
        public static string GetDeviceName() => $"{Build.Manufacturer} {Build.Model}";
    }
}
