using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SYDALIN.SMSOneClick.Mobile
{
    /// <summary>
    /// Every few seconds, one DeviceInfo JSON for each SIM to the Wi-Fi broadcast address.
    /// </summary>
    public class UdpBroadcaster
    {
        private CancellationTokenSource? cancellation;

        /// <summary>Called on the main thread, where the loop runs; Stop cancels it.</summary>
        public void StartBroadcast(int port)
        {
            cancellation?.Cancel();
            cancellation = new CancellationTokenSource();
            _ = Broadcast(port, cancellation.Token);
        }

        public void Stop() => cancellation?.Cancel();

        static async Task Broadcast(int port, CancellationToken token)
        {
            // Without READ_PHONE_NUMBERS each SIM's number goes out empty.
            await Permissions.RequestAsync<ReadPhoneNumberPermission>();

            using var udp = new UdpClient { EnableBroadcast = true };
            var target = new IPEndPoint(NetworkHelper.GetBroadcastAddress(), port);
            while (!token.IsCancellationRequested)
            {
                foreach (var sim in SimInfoHelper.GetActiveSims())
                {
                    var info = new DeviceInfo
                    {
                        DeviceName = DeviceInfoHelper.GetDeviceName(),
                        PhoneNumber = sim.Number,
                        IP = NetworkHelper.GetLocalIPv4(),
                        SimIndex = sim.SimSlotIndex,
                    };
                    await udp.SendAsync(JsonSerializer.SerializeToUtf8Bytes(info), target, token);
                }
                await Task.Delay(TimeSpan.FromSeconds(3), token);
            }
        }
    }
}
