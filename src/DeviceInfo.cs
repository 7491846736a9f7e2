/*
 * Carries one device's name, phone number, IP address and SIM index.
 */
namespace SYDALIN.SMSOneClick.Mobile
{
    public class DeviceInfo
    {
        public string? DeviceName { get; set; }

        public string? PhoneNumber { get; set; }

        public string? IP { get; set; }

        public int SimIndex { get; set; }

        /// <summary>
        /// A null or blank IP gives an empty string rather than ":2560" alone.
        /// </summary>
        public string? FullIP => !string.IsNullOrWhiteSpace(IP) ? IP + ":2560" : string.Empty;
    }
}
