/*
 * Defines the SMS request (SIM index, phone, message, send date) and a success-plus-message reply.
 */
namespace SYDALIN.SMSOneClick.Mobile
{
    public class SmsRequest
    {
        public int SimIndex { get; set; }

        public string? Phone { get; set; }

        public string? Message { get; set; }

        public DateTime SendDate { get; set; }
    }

    public class SmsRespone
    {
        public bool Success { get; set; }

        public string? Message { get; set; }
    }
}
