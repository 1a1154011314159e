using QuaneBex.Services;
using Xunit;

namespace QuaneBex.Tests;

public class RawPrinterHelperTests
{
    [Fact]
    public void TestSlipToEmptyNameArrivesWholeAtDefaultPrinter()
    {
        TestPrinters.Reset("Cashier", "مطبخ");
        var slip = EscPosGenerator.GenerateTestSlip("طابعة الكاشير الرئيسية", "الافتراضية");

        Assert.True(RawPrinterHelper.SendBytesToPrinter("", slip));

        Assert.Equal(slip, TestPrinters.Printed("Cashier"));
        Assert.Empty(TestPrinters.Printed("مطبخ"));
        Assert.Contains("الطابعة: طابعة الكاشير الرئيسية", TestPrinters.Text(TestPrinters.Printed("Cashier")));
    }

    [Fact]
    public void InstalledPrintersAreListed()
    {
        TestPrinters.Reset("مطبخ", "Cashier");

        // Expected order differs from the order passed to Reset.
        Assert.Equal(new[] { "Cashier", "مطبخ" }, RawPrinterHelper.GetInstalledPrinters());
    }

    [Fact]
    public void UnknownPrinterGivesFalse()
    {
        TestPrinters.Reset("Cashier");

        // An unknown name fails at OpenPrinter before anything is written anywhere.
        Assert.False(RawPrinterHelper.SendBytesToPrinter("Missing", EscPosGenerator.GetCashDrawerCommand()));
        Assert.Empty(TestPrinters.Printed("Cashier"));
    }
}
