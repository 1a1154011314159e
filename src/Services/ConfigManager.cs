using System;
using System.Linq;
using System.Text;
using System.Text.Unicode;
using System.Text.Encodings.Web;
using QuaneBex.Models;
using System.IO;
using System.Text.Json;

namespace QuaneBex.Services
{
    public class ConfigManager
    {
        /// <summary>
        /// The file sits next to the executable.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
        private static AppSettings? _current;
        /// <summary>
        /// Loads on first read; later reads return the same instance, so edits to it are shared
        /// until SaveSettings writes them.
        /// </summary>
        public static AppSettings Current
        {
            get
            {
                if (_current == null)
                {
                    LoadSettings();
                }
                return _current!;
            }
        }
        public static void LoadSettings()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    var json = File.ReadAllText(ConfigPath);
                    _current = JsonSerializer.Deserialize<AppSettings>(json);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading appsettings.json: " + ex.Message);
                _current = new AppSettings();
            }

            // A missing file, or one whose JSON is null, is replaced with defaults that are written
            // back at once. An unreadable file is left for the user to mend; the defaults serve
            // until then.
            if (_current == null)
            {
                _current = new AppSettings();
                SaveSettings();
            }
        }
        /// <summary>False when the file could not be written.</summary>
        public static bool SaveSettings()
        {
            try
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
                };
                var json = JsonSerializer.Serialize(_current, options);
                File.WriteAllText(ConfigPath, json);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing appsettings.json: " + ex.Message);
                return false;
            }
        }
    }
}
