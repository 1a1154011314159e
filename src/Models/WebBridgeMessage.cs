namespace QuaneBex.Models
{
    /// <summary>
    /// رسالة الصفحة عبر chrome.webview.postMessage: type is print_order, open_drawer or
    /// open_settings.
    /// </summary>
    public class WebBridgeMessage
    {
        public string type { get; set; } = "";
        public OrderPayload? order { get; set; }
        public bool? open_drawer { get; set; }
    }
}
