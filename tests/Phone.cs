using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;

/// <summary>The app started as the README says, on the stand-in device.</summary>
sealed class Phone : IDisposable
{
    public const string Running = "#00ABFD Server đang chạy ..., sẵn sàng nhận tin nhắn";
    public const string Notification = "[notification] shown 10000: App đang chạy / Dịch vụ nền đang hoạt động";
    public readonly Process Process;
    readonly List<string> lines = new();

    public Phone(int sdk = 34, int deny = 0)
    {
        // With --no-build the app must be built first. Four levels up from the test output folder
        // is the folder that holds src.
        var start = new ProcessStartInfo("dotnet", $"run --no-build --project {AppContext.BaseDirectory}/../../../../src")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            Environment = { ["ANDROID_SDK_INT"] = $"{sdk}", ["ANDROID_DENY_DIALOGS"] = $"{deny}" },
        };
        Process = Process.Start(start)!;
        // Both streams go into one list, and the handlers run on other threads, hence the lock.
        Process.OutputDataReceived += (_, e) => { lock (lines) lines.Add(e.Data ?? ""); };
        Process.ErrorDataReceived += (_, e) => { lock (lines) lines.Add(e.Data ?? ""); };
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (lines) return string.Join("\n", lines); }
    }

    /// <summary>The page as last printed.</summary>
    public string Screen => Output.Split("--- screen ---\n").Last().Split("\n---")[0];

    public static Phone Started()
    {
        var phone = new Phone();
        phone.WaitFor(() => phone.Output.Contains(Notification) && phone.Screen.Contains(Running));
        return phone;
    }

    public IEnumerable<string> Lines(string start) => Output.Split('\n').Where(l => l.StartsWith(start));

    public void WaitFor(Func<bool> done)
    {
        // This polls every 100 ms and fails after 30 s, showing the whole output.
        for (var end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(100))
            Assert.True(DateTime.Now < end, "Timed out; the output:\n" + Output);
    }

    public static string Sms(int simIndex, string phone, string message) =>
        JsonSerializer.Serialize(new { SimIndex = simIndex, Phone = phone, Message = message });

    public static JsonElement Post(string body) =>
        JsonDocument.Parse(new HttpClient().PostAsync("http://127.0.0.1:2560/", new StringContent(body)).Result.Content.ReadAsStream()).RootElement;

    public static void Sent(string body) => Assert.True(Post(body).GetProperty("Success").GetBoolean());

    public static UdpClient Listen() => new(new IPEndPoint(IPAddress.Any, 9876));

    /// <summary>
    /// This gives up after 20 s, so a missing broadcast fails the test instead of hanging it.
    /// </summary>
    public static UdpReceiveResult Receive(UdpClient udp) => udp.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(20)).Result;

    public void Dispose()
    {
        // The whole tree is killed, since dotnet run starts the app as a child process.
        Process.Kill(true);
        Process.WaitForExit();
    }
}
