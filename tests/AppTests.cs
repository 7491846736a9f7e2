using System.Text;
using Xunit;
using static Phone;

/// <summary>The app's jobs, one test at a time as the ports are shared.</summary>
public class AppTests
{
    [Fact]
    public void LaunchAtApi34AsksEveryPermissionThenShowsTheStatusAndKeepsTheNotification()
    {
        using var phone = Started();
        Assert.EndsWith($"{Running}\nIP: 127.0.0.1:2560\nTên ĐT: Google Pixel 8\nSIM: SIM 1,SIM 2\n#008000 Nhật ký\n[Reset]", phone.Screen);
        var granted = phone.Output.IndexOf("READ_PHONE_NUMBERS allowed, android.permission.POST_NOTIFICATIONS allowed");
        // An index of 0 or more means the grants were printed, and an index no greater than the
        // notification's means they came before it.
        Assert.InRange(granted, 0, phone.Output.IndexOf(Notification));
        // A second's wait, so a service that stopped itself would have printed its removal.
        Thread.Sleep(1000);
        Assert.DoesNotContain("[notification] removed", phone.Output);
    }

    [Fact]
    public void DeniedDialogsAreNotAskedAgainAndResetAsksOnceMoreThenShowsTheRunningStatus()
    {
        using var phone = new Phone(deny: 2);
        phone.WaitFor(() => phone.Screen.Contains("#B5190D READ_PHONE or SEND_SMS permission denied"));
        // Both dialogs are denied, and none is asked again until Reset.
        Assert.Equal(2, phone.Lines("[dialog]").Count());
        phone.Process.StandardInput.WriteLine("Reset");
        phone.WaitFor(() => phone.Screen.Contains(Running));
    }

    [Fact]
    public void AtApi25TheDialogsAskNeitherPhoneNumbersNorNotificationsAndTheServiceStarts()
    {
        using var phone = new Phone(sdk: 25);
        phone.WaitFor(() => phone.Output.Contains(Notification) && phone.Screen.Contains(Running));
        Assert.DoesNotContain("READ_PHONE_NUMBERS", phone.Output);
        Assert.DoesNotContain("POST_NOTIFICATIONS", phone.Output);
    }

    [Fact]
    public void BackStopsTheServiceRemovesItsNotificationAndEnds()
    {
        using var phone = Started();
        phone.Process.StandardInput.WriteLine("back");
        Assert.True(phone.Process.WaitForExit(20000));
        // Without a timeout, WaitForExit also waits until the redirected output has been read to
        // its end.
        phone.Process.WaitForExit();
        Assert.Matches(@"\[notification\] removed 10000\s*$", phone.Output);
    }

    [Fact]
    public void PostedSmsIsSentOnceWholeAnsweredAndLoggedInOrderWhilePageAndServiceShareThePort()
    {
        using var phone = Started();
        var longText = new string('a', 400);
        Sent(Sms(1, "0909", "xin chào"));
        // In the stub, 400 characters make parts of 153, 153 and 94, hence 3 parts.
        Sent(Sms(0, "0908", longText));
        phone.WaitFor(() => phone.Screen.Contains(longText));
        Assert.Equal(new[] { "[sms] slot 1 to 0909 (1 parts): xin chào", $"[sms] slot 0 to 0908 (3 parts): {longText}" }, phone.Lines("[sms]"));
        // The .{16} is the second time stamp, 16 characters in the HH:mm dd/MM/yyyy form of the
        // first.
        Assert.Matches(@"\[Reset\]\n#808080 \d\d:\d\d \d\d/\d\d/\d{4}\n#000000 0909\n#2F4F4F xin chào\n#808080 .{16}\n#000000 0908\n#2F4F4F a{400}$", phone.Screen);
        Assert.DoesNotContain("E/MyForegroundService", phone.Output);
    }

    [Fact]
    public void MistakesAnswerFalseWithTheReasonAndSendNothing()
    {
        using var phone = Started();
        // "invalid start of a value" comes from System.Text.Json's message for a body that is not
        // JSON.
        var mistakes = new[]
        {
            (Sms(5, "0909", "x"), "No SIM in slot 5"), (Sms(0, "", "x"), "Invalid destinationAddress"), ("hello", "invalid start of a value"),
        };
        foreach (var (body, reason) in mistakes)
        {
            var answer = Post(body);
            Assert.False(answer.GetProperty("Success").GetBoolean());
            Assert.Contains(reason, answer.GetProperty("Message").GetString());
        }
        Sent(Sms(0, "0909", "ok"));
        phone.WaitFor(() => phone.Screen.EndsWith("#2F4F4F ok"));
        Assert.Single(phone.Lines("[sms]"));
        // A single time stamp shows the failed requests left no log entry.
        Assert.Single(phone.Screen.Split('\n'), l => l.StartsWith("#808080"));
    }

    [Fact]
    public void ResetEmptiesTheLogAndRestartsTheServerAndTheBroadcast()
    {
        using var udp = Listen();
        using var phone = Started();
        Sent(Sms(0, "0909", "trước"));
        phone.WaitFor(() => phone.Screen.Contains("trước"));
        var oldSender = Receive(udp).RemoteEndPoint;
        phone.Process.StandardInput.WriteLine("Reset");
        phone.WaitFor(() => phone.Screen.EndsWith("[Reset]"));
        // This drops the datagrams sent before Reset.
        while (udp.Available > 0)
            Receive(udp);
        // Two rounds from the new broadcast, none from the old one.
        Assert.DoesNotContain(oldSender, Enumerable.Range(0, 4).Select(_ => Receive(udp).RemoteEndPoint).ToList());
        Sent(Sms(0, "0909", "sau"));
        phone.WaitFor(() => phone.Screen.EndsWith("#2F4F4F sau"));
    }

    [Fact]
    public void ResetWhileAnotherProgramHoldsThePortLeavesTheAppRunning()
    {
        // Holding port 2560 makes the app's listener fail to start.
        using var holder = System.Net.Sockets.TcpListener.Create(2560);
        holder.Start();
        using var phone = new Phone();
        // The notification's removal shows the service has stopped.
        phone.WaitFor(() => phone.Output.Contains("[notification] removed"));
        phone.Process.StandardInput.WriteLine("Reset");
        Thread.Sleep(1000);
        Assert.False(phone.Process.HasExited);
    }

    [Fact]
    public void BroadcastSendsEachSimsDeviceInfoEveryFewSeconds()
    {
        using var udp = Listen();
        using var phone = Started();
        var received = Enumerable.Range(0, 4).Select(_ => (Json: Encoding.UTF8.GetString(Receive(udp).Buffer), At: DateTime.Now)).ToList();
        // These are the numbers and slots of the stub's two SIMs, which alternate within each
        // round.
        Assert.Equal(new[] { 0, 1, 0, 1 }.Select(i => $"{{\"DeviceName\":\"Google Pixel 8\",\"PhoneNumber\":\"090{i + 1}00000{i + 1}\","
            + $"\"IP\":\"127.0.0.1\",\"SimIndex\":{i},\"FullIP\":\"127.0.0.1:2560\"}}"), received.Select(r => r.Json));
        // Items 1 and 2 fall in two different rounds, which are more than 2 seconds apart.
        Assert.True(received[2].At - received[1].At > TimeSpan.FromSeconds(2));
    }
}
