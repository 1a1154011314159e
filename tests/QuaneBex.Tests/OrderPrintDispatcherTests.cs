using System.Net.Sockets;
using System.Text.Json;
using QuaneBex.Models;
using QuaneBex.Services;
using Xunit;

namespace QuaneBex.Tests;

public class OrderPrintDispatcherTests
{
    /// <summary>
    /// The item categories differ in case from the printer lists below, so case-insensitive
    /// matching is exercised. Total 4500, discount 500 and tax 250 must give a net due of 4250 on
    /// the receipt.
    /// </summary>
    private const string PrintOrder = """
        {"type": "print_order", "open_drawer": true, "order": {
          "daily_order_number": 12, "invoice_number": "INV-1", "order_type": "سفري", "total_amount": 4500,
          "discount_amount": 500, "tax_amount": 250,
          "items": [
            {"name": "شاورما", "category": "grill", "quantity": 2, "unit_price": 1500, "total_price": 3000},
            {"name": "عصير ليمون", "category": "Drinks", "quantity": 1, "unit_price": 1500, "total_price": 1500}]}}
        """;

    /// <summary>
    /// These are the receipt's first five bytes when no kick is embedded. With a kick, the five
    /// kick bytes come right after the first two.
    /// </summary>
    private static readonly byte[] ReceiptStartWithoutKick = { 0x1B, 0x40, 0x1B, 0x61, 0x01 };

    /// <summary>Main printer "Receipt" beside the stand-in's default "Cashier"; every option on.</summary>
    private static AppSettings Configure(params KitchenPrinterConfig[] kitchenPrinters)
    {
        TestPrinters.Reset("Cashier", "Receipt");
        var cfg = ConfigManager.Current;
        cfg.MainUsbPrinterName = "Receipt";
        // Current may carry changes from earlier tests, so all three options are set again here.
        cfg.AutoPrintCustomerReceipt = cfg.AutoOpenCashDrawer = cfg.AutoPrintKitchenTickets = true;
        cfg.KitchenPrinters = kitchenPrinters.ToList();
        return cfg;
    }

    private static KitchenPrinterConfig At(TcpListener listener, string name, params string[] categories) =>
        new() { Name = name, IpAddress = "127.0.0.1", Port = TestPrinters.Port(listener), TargetCategories = categories.ToList() };

    /// <summary>As MainWindow handles the page's message.</summary>
    private static Task DispatchAsync(string json)
    {
        var msg = JsonSerializer.Deserialize<WebBridgeMessage>(json)!;
        // A missing open_drawer counts as true.
        return OrderPrintDispatcher.DispatchOrderPrintAsync(msg.order!, msg.open_drawer ?? true);
    }

    [Fact]
    public async Task PrintOrderSendsReceiptWithKickAndEachSectionOnlyItsItems()
    {
        var kitchen = TestPrinters.Listen();
        var bar = TestPrinters.Listen();
        var disabled = TestPrinters.Listen();
        var desserts = TestPrinters.Listen();
        // The disabled printer covers both categories, so only IsEnabled keeps it from getting a
        // ticket.
        var off = At(disabled, "معطلة", "grill", "drinks");
        off.IsEnabled = false;
        // The desserts printer matches no item, so it must get no connection.
        Configure(At(kitchen, "المطبخ", "GRILL"), At(bar, "البار", "drinks"), off, At(desserts, "الحلويات", "desserts"));

        await DispatchAsync(PrintOrder);

        var receipt = TestPrinters.Printed("Receipt");
        Assert.Equal(new byte[] { 0x1B, 0x40 }.Concat(TestPrinters.DrawerKick), receipt.Take(7));
        Assert.Contains("شاورما", TestPrinters.Text(receipt));
        Assert.Contains("عصير ليمون", TestPrinters.Text(receipt));
        Assert.Contains($"الصافي المطلوب: {4250m:N0} ر.ي", TestPrinters.Text(receipt));

        var kitchenTicket = TestPrinters.Text(await TestPrinters.ReceiveAsync(kitchen));
        Assert.Contains("*** المطبخ ***", kitchenTicket);
        Assert.Contains("[ 2x ]  شاورما", kitchenTicket);
        Assert.DoesNotContain("عصير", kitchenTicket);

        var barTicket = TestPrinters.Text(await TestPrinters.ReceiveAsync(bar));
        Assert.Contains("*** البار ***", barTicket);
        Assert.Contains("[ 1x ]  عصير ليمون", barTicket);
        Assert.DoesNotContain("شاورما", barTicket);

        // Dispatch awaits every send, so any connection made would already be pending here.
        Assert.False(disabled.Pending());
        Assert.False(desserts.Pending());
    }

    [Theory]
    [InlineData("false", true)]
    [InlineData("true", false)]
    public async Task ReceiptHasNoKickUnlessAskedAndEnabled(string openDrawer, bool autoOpenCashDrawer)
    {
        Configure().AutoOpenCashDrawer = autoOpenCashDrawer;

        await DispatchAsync(PrintOrder.Replace("\"open_drawer\": true", "\"open_drawer\": " + openDrawer));

        // The receipt still prints; only the kick is missing.
        Assert.Equal(ReceiptStartWithoutKick, TestPrinters.Printed("Receipt").Take(5));
    }

    [Fact]
    public async Task WithReceiptAndTicketsOffOnlyTheDrawerOpens()
    {
        var kitchen = TestPrinters.Listen();
        var cfg = Configure(At(kitchen, "المطبخ", "grill"));
        cfg.AutoPrintCustomerReceipt = cfg.AutoPrintKitchenTickets = false;

        await DispatchAsync(PrintOrder);

        // The whole job is just the kick, with no receipt bytes.
        Assert.Equal(TestPrinters.DrawerKick, TestPrinters.Printed("Receipt"));
        Assert.False(kitchen.Pending());
    }

    [Fact]
    public void OpenDrawerWritesJustTheKick()
    {
        Configure();

        OrderPrintDispatcher.OpenCashDrawerOnly();

        Assert.Equal(TestPrinters.DrawerKick, TestPrinters.Printed("Receipt"));
    }
}
