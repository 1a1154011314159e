using QuaneBex.Services;
using Xunit;

namespace QuaneBex.Tests;

public class NetworkPrinterServiceTests
{
    [Fact]
    public async Task ConnectionCheckIsTrueOnListeningPortAndFalseOnClosedOne()
    {
        var listener = TestPrinters.Listen();
        int port = TestPrinters.Port(listener);

        Assert.True(await NetworkPrinterService.TestConnectionAsync("127.0.0.1", port, 2000));

        // After Stop the port refuses connections, and both calls give false instead of throwing.
        listener.Stop();
        Assert.False(await NetworkPrinterService.TestConnectionAsync("127.0.0.1", port, 2000));
        Assert.False(await NetworkPrinterService.PrintTestTicketAsync("127.0.0.1", port, "المطبخ"));
    }

    [Fact]
    public async Task TestTicketArrivesWhole()
    {
        var listener = TestPrinters.Listen();
        int port = TestPrinters.Port(listener);

        Assert.True(await NetworkPrinterService.PrintTestTicketAsync("127.0.0.1", port, "المطبخ"));

        // ReceiveAsync reads until the sender closes the connection, so the whole ticket is
        // checked.
        var text = TestPrinters.Text(await TestPrinters.ReceiveAsync(listener));
        // The printer is reset first, and the paper is cut last.
        Assert.StartsWith("\x1B@", text);
        Assert.EndsWith("\x1DVA\x03", text);
        Assert.Contains("الطابعة: المطبخ\r\n", text);
        Assert.Contains($"المنفذ: 127.0.0.1:{port}\r\n", text);
    }
}
