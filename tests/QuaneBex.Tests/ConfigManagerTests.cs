using System.Reflection;
using System.Text.Json;
using QuaneBex.Models;
using QuaneBex.Services;
using Xunit;

namespace QuaneBex.Tests;

public class ConfigManagerTests
{
    /// <summary>
    /// Every test reads and overwrites this one file, which is one reason the tests run one at a
    /// time.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

    /// <summary>As at a new start of the program: the next read of Current loads the file.</summary>
    private static void Restart() =>
        typeof(ConfigManager).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);

    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    public void MissingFileGivesDefaultsWrittenBackAndUnreadableOneIsKept(string? fileText)
    {
        // The null case tests a missing file. The other case tests unreadable JSON.
        File.Delete(ConfigPath);
        if (fileText != null) File.WriteAllText(ConfigPath, fileText);
        // Restart clears the private static field "_current" by name. Renaming that field breaks
        // these tests.
        Restart();

        var cfg = ConfigManager.Current;

        // Current is cached: reading it again gives the same instance.
        Assert.Same(cfg, ConfigManager.Current);
        Assert.Equal("https://pos-server.example/pos.php", cfg.ServerUrl);
        Assert.True(cfg.IsKioskMode);
        Assert.Equal("1234", cfg.ManagerPin);
        Assert.Equal(new[] { "المطبخ", "البار" }, cfg.KitchenPrinters.Select(p => p.Name));
        // A missing file is recreated from the defaults. The comparison goes through JSON because
        // AppSettings has no equality of its own.
        if (fileText == null)
            Assert.Equal(JsonSerializer.Serialize(cfg), JsonSerializer.Serialize(JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(ConfigPath))));
        else
            Assert.Equal(fileText, File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void SavedSettingsLoadBack()
    {
        // This starts from whatever an earlier test left in Current. Comparing the serialized
        // forms covers every field either way.
        var cfg = ConfigManager.Current;
        cfg.ServerUrl = "http://localhost/restaurant.example/pos.php";
        cfg.IsKioskMode = false;
        cfg.ManagerPin = "9876";
        cfg.MainUsbPrinterName = "طابعة الكاشير";
        cfg.AutoOpenCashDrawer = false;
        cfg.KitchenPrinters = new()
        {
            new KitchenPrinterConfig { Id = 7, Name = "المشويات", IpAddress = "127.0.0.1", Port = 9101, IsEnabled = false, TargetCategories = { "مشويات", "Grill" } }
        };
        Assert.True(ConfigManager.SaveSettings());
        Restart();

        var loaded = ConfigManager.Current;

        Assert.NotSame(cfg, loaded);
        Assert.Equal(JsonSerializer.Serialize(cfg), JsonSerializer.Serialize(loaded));
        Assert.Contains("\"المشويات\"", File.ReadAllText(ConfigPath));

        // A file that cannot be written is reported, not taken as saved.
        File.Delete(ConfigPath);
        // A directory at the file's path makes the write fail.
        Directory.CreateDirectory(ConfigPath);
        try { Assert.False(ConfigManager.SaveSettings()); }
        finally { Directory.Delete(ConfigPath); }
    }
}
