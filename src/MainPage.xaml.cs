/*
 * Runs the page that asks for SMS and phone permission, then starts an SMS HTTP server and a UDP
 * broadcast on port 9876, and shows the IP, device name and SIM slots. Received requests are added
 * to the bound SmsRequests list on the main thread. Reset, leaving the page and returning to it
 * stop or restart both services.
 */
using System.Collections.ObjectModel;

namespace SYDALIN.SMSOneClick.Mobile;

public partial class MainPage : ContentPage
{
    public ObservableCollection<SmsRequest> SmsRequests { get; set; } = new();
    private SmsHttpServer? server;
    private UdpBroadcaster? udpBroadcaster;
    /// <summary>
    /// Set while a reset runs, so clicks during the awaited restart are ignored.
    /// </summary>
    private bool _isResetting = false;

    public MainPage()
    {
        InitializeComponent();

        BindingContext = this;

        StartServer();
    }

    private async Task StartServer()
    {
        var status = await Permissions.RequestAsync<SmsAndPhonePermission>();
        // On refusal neither service is created, so the later ?. Stop and Start calls do nothing.
        if (status != PermissionStatus.Granted)
        {
            lblStatus.TextColor = Color.FromHex("#B5190D");
            lblStatus.Text = "READ_PHONE or SEND_SMS permission denied";
            return;
        }

        server = new SmsHttpServer();
        server.Start();
        server.OnSmsReceived += SmsHttpServer_OnSmsReceived;

        // 2. Bắt đầu broadcast UDP
        udpBroadcaster = new UdpBroadcaster();
        udpBroadcaster.StartBroadcast(9876); // phải khớp với port bên nhận

        lblStatus.TextColor = Color.FromHex("#00ABFD");

        string ip = NetworkHelper.GetLocalIPv4();

        List<int> simSlots = SimInfoHelper.GetSimSlots();

        // Example: simSlots [0, 1] is shown as "SIM 1,SIM 2", one higher than each slot value.
        lblStatus.Text = $"Server đang chạy ..., sẵn sàng nhận tin nhắn\nIP: {ip}:2560" +
                         $"\nTên ĐT: {DeviceInfoHelper.GetDeviceName()}\nSIM: {string.Join(",", simSlots.Select(x => $"SIM {x + 1}"))}";
    }

    private void SmsHttpServer_OnSmsReceived(SmsRequest sms)
    {
        // The add is queued on the UI thread because the collection is bound to the page and the
        // event may be raised off that thread.
        MainThread.BeginInvokeOnMainThread(() => SmsRequests.Add(sms));
    }

    private async void OnResetClicked(object sender, EventArgs e)
    {
        if (_isResetting)
            return;

        _isResetting = true;
        if (sender is Button btn)
        {
            btn.IsEnabled = false;
        }
        try
        {
            // 1. Stop cả hai service đang chạy
            server?.Stop();
            udpBroadcaster?.Stop();

            // 2. Xoá dữ liệu nếu muốn (ví dụ reset log, count, ...)
            SmsRequests.Clear();

            // 3. Khởi động lại
            await StartServer();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Lỗi", "Không thể reset server:\n" + ex.Message, "OK");
        }
        finally
        {
            // The button is re-enabled and the flag cleared even when the restart throws.
            if (sender is Button button)
            {
                button.IsEnabled = true;
            }
            _isResetting = false;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Dừng khi rời khỏi trang
        server?.Stop();
        udpBroadcaster?.Stop();

        ForegroundServiceHelper.StopForegroundService();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Restarts what OnDisappearing stopped.
        server?.Start();
        udpBroadcaster?.StartBroadcast(9876);
        ForegroundServiceHelper.StartForegroundService();
    }
}
