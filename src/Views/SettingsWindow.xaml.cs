/*
 * Window that edits the shared ConfigManager.Current settings and lets the user test the server
 * URL, the main USB printer, the cash drawer and each kitchen printer before saving. On load,
 * settings are copied into the controls. Kitchen printers become KitchenPrinterViewModel rows in
 * an ObservableCollection bound to ItemsKitchenPrinters, with categories edited as one
 * comma-separated string. Test handlers read the controls as they currently stand, so unsaved
 * edits can be tried out. Saving writes the control values back into the same Current object,
 * rebuilds the kitchen list from the rows and calls ConfigManager.SaveSettings. Only a successful
 * write sets SettingsChanged and closes the window.
 */
using QuaneBex.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaneBex.Views
{
    /// <summary>
    /// نافذة الإعدادات الشاملة.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// The caller reads this after the window closes. It is true only after a save whose file
        /// write succeeded.
        /// </summary>
        public bool SettingsChanged { get; private set; } = false;
        /// <summary>
        /// Working copies of the kitchen printers. Nothing here reaches the settings until
        /// SaveSettings_Click rebuilds the list from these rows.
        /// </summary>
        private ObservableCollection<KitchenPrinterViewModel> _kitchenPrinters = new();

        public SettingsWindow()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it fills named controls that only
            // exist after that call.
            LoadCurrentSettings();
        }

        private void LoadCurrentSettings()
        {
            var cfg = ConfigManager.Current;
            TxtServerUrl.Text = cfg.ServerUrl;
            ChkKioskMode.IsChecked = cfg.IsKioskMode;
            TxtManagerPin.Text = cfg.ManagerPin;
            ChkAutoPrintReceipt.IsChecked = cfg.AutoPrintCustomerReceipt;
            ChkOpenCashDrawer.IsChecked = cfg.AutoOpenCashDrawer;
            ChkAutoPrintKitchen.IsChecked = cfg.AutoPrintKitchenTickets;

            // تحميل طابعات النظام المثبتة
            var printers = RawPrinterHelper.GetInstalledPrinters();
            // Index 0 is always the Windows-default placeholder. Every handler below treats
            // SelectedIndex > 0 as a real printer and anything else as an empty name.
            CmbUsbPrinters.Items.Clear();
            CmbUsbPrinters.Items.Add("[الطابعة الافتراضية للويندوز]");
            foreach (var p in printers)
            {
                CmbUsbPrinters.Items.Add(p);
            }

            // A saved printer that is no longer installed falls back to index 0. Saving afterwards
            // stores an empty name, so the old name is dropped.
            if (!string.IsNullOrEmpty(cfg.MainUsbPrinterName) && printers.Contains(cfg.MainUsbPrinterName))
            {
                CmbUsbPrinters.SelectedItem = cfg.MainUsbPrinterName;
            }
            else
            {
                CmbUsbPrinters.SelectedIndex = 0;
            }

            // تحميل طابعات المطبخ
            _kitchenPrinters.Clear();
            if (cfg.KitchenPrinters != null)
            {
                foreach (var kp in cfg.KitchenPrinters)
                {
                    // Categories are joined with ", " for editing. A null list becomes an empty
                    // string, which splits back into an empty list on save.
                    _kitchenPrinters.Add(new KitchenPrinterViewModel
                    {
                        Id = kp.Id,
                        Name = kp.Name,
                        IpAddress = kp.IpAddress,
                        Port = kp.Port,
                        IsEnabled = kp.IsEnabled,
                        TargetCategoriesString = kp.TargetCategories != null ? string.Join(", ", kp.TargetCategories) : ""
                    });
                }
            }
            ItemsKitchenPrinters.ItemsSource = _kitchenPrinters;
        }

        /// <summary>
        /// This only fills the text box. Nothing is stored until Save is clicked.
        /// </summary>
        private void SetCloudUrl_Click(object sender, RoutedEventArgs e)
        {
            TxtServerUrl.Text = "https://pos-server.example/pos.php";
        }

        private void SetLocalhostUrl_Click(object sender, RoutedEventArgs e)
        {
            TxtServerUrl.Text = "http://localhost/restaurant.example/pos.php";
        }

        private async void TestUrl_Click(object sender, RoutedEventArgs e)
        {
            // The URL tested is the typed, trimmed one, not the saved one. A blank box does
            // nothing.
            string url = TxtServerUrl.Text.Trim();
            if (string.IsNullOrEmpty(url)) return;

            TxtStatusMsg.Text = "جاري فحص الاتصال بالرابط...";
            try
            {
                // A timeout arrives as an exception and ends up in the catch below, like any other
                // network failure.
                using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                var res = await http.GetAsync(url);
                if (res.IsSuccessStatusCode)
                {
                    MessageBox.Show($"تم الاتصال بالرابط بنجاح! ({(int)res.StatusCode})", "نجاح الاتصال", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStatusMsg.Text = "الاتصال ممتاز ✅";
                }
                else
                {
                    MessageBox.Show($"استجاب السيرفر برمز: {(int)res.StatusCode}", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"تعذر الاتصال بالرابط:\n{ex.Message}", "خطأ في الاتصال", MessageBoxButton.OK, MessageBoxImage.Error);
                TxtStatusMsg.Text = "تعذر الاتصال ❌";
            }
        }

        private void TestUsbPrint_Click(object sender, RoutedEventArgs e)
        {
            // The empty string stands for the placeholder entry and is passed to RawPrinterHelper
            // unchanged. The slip's endpoint shows either the printer name or the default label.
            string selectedPrinter = CmbUsbPrinters.SelectedIndex > 0 ? CmbUsbPrinters.SelectedItem.ToString() : "";
            try
            {
                var testBytes = EscPosGenerator.GenerateTestSlip("طابعة الكاشير الرئيسية", string.IsNullOrEmpty(selectedPrinter) ? "الافتراضية" : selectedPrinter);
                // A false result and a thrown exception are reported with different messages.
                bool success = RawPrinterHelper.SendBytesToPrinter(selectedPrinter, testBytes);
                if (success)
                    MessageBox.Show("تم إرسال أمر الطباعة التجريبية بنجاح!", "طباعة تجريبية", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("فشل إرسال أمر الطباعة للطابعة المحددة.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TestOpenDrawer_Click(object sender, RoutedEventArgs e)
        {
            // The same selection rule applies here. Only the drawer bytes are sent, with no
            // ESC_INIT and no text.
            string selectedPrinter = CmbUsbPrinters.SelectedIndex > 0 ? CmbUsbPrinters.SelectedItem.ToString() : "";
            try
            {
                var cmd = EscPosGenerator.GetCashDrawerCommand();
                bool success = RawPrinterHelper.SendBytesToPrinter(selectedPrinter, cmd);
                if (success)
                    MessageBox.Show("تم إرسال نبضة فتح درج النقود!", "درج النقود", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show("فشل إرسال أمر فتح الدرج للطابعة.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"خطأ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void TestKitchenPing_Click(object sender, RoutedEventArgs e)
        {
            // Tag carries the row's view model, so the test uses that row's current, possibly
            // unsaved, address and port. Any other sender is ignored.
            if (sender is Button btn && btn.Tag is KitchenPrinterViewModel kp)
            {
                // The button stays disabled while the await runs, so the same test cannot start
                // twice. Its label is restored afterwards.
                btn.IsEnabled = false;
                btn.Content = "⏳ فحص...";
                bool ok = await NetworkPrinterService.TestConnectionAsync(kp.IpAddress, kp.Port, 2000);
                btn.IsEnabled = true;
                btn.Content = "📡 فحص";
                if (ok)
                    MessageBox.Show($"طابعة '{kp.Name}' ({kp.IpAddress}:{kp.Port}) متصلة وجاهزة بالشبكة! 🟢", "فحص الطابعة", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show($"تعذر الوصول لطابعة '{kp.Name}' على ({kp.IpAddress}:{kp.Port}). تأكد من تشغيلها وتوصيل كابل الشبكة. 🔴", "غير متصلة", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void TestKitchenPrint_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is KitchenPrinterViewModel kp)
            {
                btn.IsEnabled = false;
                btn.Content = "⏳ طباعة...";
                // Same pattern as the ping test: the row's current values are used, and the button
                // is locked until the await finishes.
                bool ok = await NetworkPrinterService.PrintTestTicketAsync(kp.IpAddress, kp.Port, kp.Name);
                btn.IsEnabled = true;
                btn.Content = "🖨️ تجربة";
                if (ok)
                    MessageBox.Show($"تمت طباعة تذكرة تجريبية بنجاح على طابعة '{kp.Name}'! ✅", "نجاح الطباعة", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show($"فشل إرسال أمر الطباعة لطابعة '{kp.Name}'. تأكد من عنوان الـ IP والمنفذ.", "خطأ طباعة", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            var cfg = ConfigManager.Current;
            cfg.ServerUrl = TxtServerUrl.Text.Trim();
            // A null IsChecked counts as checked, and the same applies to the other checkboxes
            // below.
            cfg.IsKioskMode = ChkKioskMode.IsChecked ?? true;
            // A blank or whitespace PIN is replaced with a fixed default, so the PIN is never
            // stored empty from here.
            cfg.ManagerPin = string.IsNullOrWhiteSpace(TxtManagerPin.Text) ? "1234" : TxtManagerPin.Text.Trim();

            cfg.MainUsbPrinterName = CmbUsbPrinters.SelectedIndex > 0 ? CmbUsbPrinters.SelectedItem.ToString() : "";
            cfg.AutoPrintCustomerReceipt = ChkAutoPrintReceipt.IsChecked ?? true;
            cfg.AutoOpenCashDrawer = ChkOpenCashDrawer.IsChecked ?? true;
            cfg.AutoPrintKitchenTickets = ChkAutoPrintKitchen.IsChecked ?? true;

            // The list is replaced rather than merged, so rows removed in the window disappear
            // from the settings.
            cfg.KitchenPrinters = new();
            foreach (var vm in _kitchenPrinters)
            {
                // Both the Latin comma and the Arabic comma separate categories. For example,
                // "Drinks، Juices, ," yields Drinks and Juices, because trimming turns the last
                // piece into an empty string and it is dropped.
                var cats = vm.TargetCategoriesString.Split(new[] { ',', '،' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToList();
                cfg.KitchenPrinters.Add(new Models.KitchenPrinterConfig
                {
                    Id = vm.Id,
                    Name = vm.Name,
                    IpAddress = vm.IpAddress,
                    Port = vm.Port,
                    IsEnabled = vm.IsEnabled,
                    TargetCategories = cats
                });
            }

            // At this point Current already holds the edited values. A failed write keeps the
            // window open and leaves SettingsChanged as it was.
            if (!ConfigManager.SaveSettings())
            {
                TxtStatusMsg.Text = "تعذر حفظ الإعدادات ❌";
                MessageBox.Show("تعذر حفظ ملف الإعدادات appsettings.json. تأكد من صلاحية الكتابة في مجلد البرنامج.", "خطأ في الحفظ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SettingsChanged = true;
            TxtStatusMsg.Text = "تم حفظ الإعدادات وتطبيقها بنجاح! ✅";
            MessageBox.Show("تم حفظ الإعدادات وتطبيقها بنجاح!", "حفظ الإعدادات", MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing here does not save, and SettingsChanged keeps whatever value it had.
            this.Close();
        }
    }
}
