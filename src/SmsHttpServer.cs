using System.Net;
using System.Text.Json;
using Android.Telephony;

namespace SYDALIN.SMSOneClick.Mobile
{
    /// <summary>
    /// Sends each SmsRequest posted to port 2560 as an SMS. The started servers share one
    /// listener: the first Start opens it, the last Stop closes it, and each SMS sent raises
    /// OnSmsReceived of all of them.
    /// </summary>
    public class SmsHttpServer
    {
        static readonly List<SmsHttpServer> started = new();
        static HttpListener? listener;

        public event Action<SmsRequest>? OnSmsReceived;

        public void Start()
        {
            lock (started)
            {
                if (listener == null)
                {
                    var opened = new HttpListener();
                    opened.Prefixes.Add("http://*:2560/");
                    opened.Start();
                    // Set only after Start succeeds: if the port is taken, Start throws, listener
                    // stays null, this server is not added, and a later Start tries again.
                    listener = opened;
                    // The thread gets the listener it serves, so it ends when that one closes,
                    // even if a new one has been opened since.
                    new Thread(() => Serve(opened)) { IsBackground = true }.Start();
                }
                if (!started.Contains(this))
                    started.Add(this);
            }
        }

        public void Stop()
        {
            lock (started)
            {
                // Remove is false for a server that was not started, so a repeated Stop cannot
                // close the listener the others use.
                if (started.Remove(this) && started.Count == 0)
                {
                    listener?.Close();
                    listener = null;
                }
            }
        }

        static void Serve(HttpListener opened)
        {
            while (opened.IsListening)
            {
                try
                {
                    var context = opened.GetContext();
                    context.Response.ContentType = "application/json";
                    context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(Send(context.Request)), false);
                }
                catch (Exception)
                {
                    // A client gone before its answer, or the listener closed, which ends the loop.
                }
            }
        }

        static SmsRespone Send(HttpListenerRequest request)
        {
            try
            {
                var sms = JsonSerializer.Deserialize<SmsRequest>(request.InputStream, JsonSerializerOptions.Web)
                    ?? throw new JsonException("The body is not an SmsRequest");
                // SimIndex is matched to the SIM's slot, not to its position in the list.
                var sim = SimInfoHelper.GetActiveSims().FirstOrDefault(s => s.SimSlotIndex == sms.SimIndex)
                    ?? throw new ArgumentException($"No SIM in slot {sms.SimIndex}");
                var smsManager = SmsManager.GetSmsManagerForSubscriptionId(sim.SubscriptionId)!;
                sms.SendDate = DateTime.Now;
                // With no sent or delivery intents, Success only means the parts were handed to
                // SmsManager.
                smsManager.SendMultipartTextMessage(sms.Phone, null, smsManager.DivideMessage(sms.Message), null, null);
                lock (started)
                    started.ForEach(server => server.OnSmsReceived?.Invoke(sms));
                return new SmsRespone { Success = true };
            }
            catch (Exception ex)
            {
                // Any failure, bad JSON included, becomes an answer with Success false, and the
                // loop keeps serving.
                return new SmsRespone { Success = false, Message = ex.Message };
            }
        }
    }
}
