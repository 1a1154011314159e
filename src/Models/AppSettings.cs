using System.Collections.Generic;

namespace QuaneBex.Models
{
    /// <summary>
    /// محتوى ملف appsettings.json، يقرأه ويحفظه ConfigManager.
    /// </summary>
    public class AppSettings
    {
        public string ServerUrl { get; set; } = "https://pos-server.example/pos.php";
        public bool IsKioskMode { get; set; } = true;
        public string ManagerPin { get; set; } = "1234";
        /// <summary>An empty name means the Windows default printer.</summary>
        public string MainUsbPrinterName { get; set; } = "";
        public bool AutoPrintCustomerReceipt { get; set; } = true;
        public bool AutoOpenCashDrawer { get; set; } = true;
        public bool AutoPrintKitchenTickets { get; set; } = true;
        /// <summary>
        /// The settings window edits these rows but cannot add any, so the defaults hold the
        /// kitchen and the bar, with no address or categories until the user types them.
        /// </summary>
        public List<KitchenPrinterConfig> KitchenPrinters { get; set; } = new()
        {
            new KitchenPrinterConfig { Id = 1, Name = "المطبخ" },
            new KitchenPrinterConfig { Id = 2, Name = "البار" }
        };
    }
}
