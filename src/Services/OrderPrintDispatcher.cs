using System;
using System.Linq;
using System.Threading.Tasks;
using QuaneBex.Models;

namespace QuaneBex.Services
{
    /// <summary>
    /// يوزع طلب الصفحة: فاتورة الزبون على الطابعة الرئيسية وتذاكر الأقسام على طابعات الشبكة.
    /// </summary>
    public class OrderPrintDispatcher
    {
        /// <summary>
        /// The receipt or the drawer kick is finished before any kitchen ticket starts.
        /// </summary>
        public static async Task DispatchOrderPrintAsync(OrderPayload order, bool openDrawer)
        {
            var cfg = ConfigManager.Current;
            // Both the page's request and the setting must be true to kick the drawer.
            bool kickDrawer = openDrawer && cfg.AutoOpenCashDrawer;

            if (cfg.AutoPrintCustomerReceipt)
            {
                // The kick goes inside the receipt job, right after the reset bytes, so one
                // spooler job both prints and opens the drawer.
                var receipt = EscPosGenerator.GenerateCustomerReceipt(order, kickDrawer);
                // The winspool calls block, so they run off the calling thread.
                await Task.Run(() => RawPrinterHelper.SendBytesToPrinter(cfg.MainUsbPrinterName, receipt));
            }
            else if (kickDrawer)
            {
                // With no receipt to carry it, a requested kick still goes out alone.
                await Task.Run(OpenCashDrawerOnly);
            }

            // A null list in the file means no kitchen printers, as in the settings window.
            if (cfg.AutoPrintKitchenTickets && cfg.KitchenPrinters != null)
            {
                // Printers with null categories are skipped rather than throwing. A printer with
                // no matching items gets no connection at all.
                var tickets = cfg.KitchenPrinters
                    .Where(p => p.IsEnabled && p.TargetCategories != null)
                    .Select(p => (printer: p, items: order.items.Where(it => p.TargetCategories.Contains(it.category, StringComparer.OrdinalIgnoreCase)).ToList()))
                    .Where(t => t.items.Count > 0)
                    .Select(t => NetworkPrinterService.SendBytesAsync(t.printer.IpAddress, t.printer.Port, EscPosGenerator.GenerateKitchenTicket(order, t.printer.Name, t.items)));
                // Tickets go out in parallel. One printer failing gives false for that printer
                // only and does not stop the others.
                await Task.WhenAll(tickets);
            }
        }

        public static void OpenCashDrawerOnly()
        {
            RawPrinterHelper.SendBytesToPrinter(ConfigManager.Current.MainUsbPrinterName, EscPosGenerator.GetCashDrawerCommand());
        }
    }
}
