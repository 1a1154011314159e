/*
 * Hosts a WebView2 browser showing the point-of-sale web page whose address comes from
 * ConfigManager.Current, with an optional borderless kiosk frame. Once the window has loaded, it
 * creates the browser with a per-user data folder, hides browser-style controls, injects flags the
 * page can detect, and navigates. The page sends web messages back, which are routed to
 * OrderPrintDispatcher for printing and the cash drawer, or to the PIN-guarded settings flow.
 * Exit, close in kiosk mode and settings all pass through PinDialog, and _isClosingFromAuth
 * records a passed check so the Closing handler does not ask again.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using QuaneBex.Services;
using QuaneBex.Models;
using QuaneBex.Views;

namespace QuaneBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by ExitApp_Click just before Shutdown and by the Closing handler after a PIN check
        /// passes, so MainWindow_Closing lets later close attempts through without a prompt.
        /// </summary>
        private bool _isClosingFromAuth = false;

        public MainWindow()
        {
            InitializeComponent();
            // The window frame is set here, before the window is shown, while the browser setup
            // waits for the Loaded event.
            ApplyKioskMode();
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
            
            // إضافة الهوت كي للمشرف (Ctrl + Shift + S) لفتح الإعدادات بأمان
            this.KeyDown += MainWindow_KeyDown;
        }

        /// <summary>
        /// Kiosk mode gives a borderless, non-resizable, maximized window, and anything else gives
        /// a normal framed, resizable one. PromptAndOpenSettings calls this again, so toggling the
        /// flag takes effect without a restart.
        /// </summary>
        private void ApplyKioskMode()
        {
            var config = ConfigManager.Current;
            if (config.IsKioskMode)
            {
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.ResizeMode = ResizeMode.CanResize;
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// This is async void because it is an event handler, and InitializeWebViewAsync catches
        /// its own exceptions so none escape here.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeWebViewAsync();
        }

        private async Task InitializeWebViewAsync()
        {
            try
            {
                // إعداد مجلد بيانات محرك WebView2 في %LOCALAPPDATA% لضمان الأماكنية والسرعة
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaneBex", "WebViewData");
                // CreateDirectory does nothing if the folder already exists, so this runs on every
                // start.
                Directory.CreateDirectory(userDataFolder);

                // Passing null for the browser folder uses the installed WebView2 runtime, and the
                // custom user data folder keeps cookies and cache under LocalApplicationData.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // CoreWebView2 is null until this completes, so every setting and subscription
                // below must come after it.
                await posWebView.EnsureCoreWebView2Async(env);

                // تخصيص إعدادات عرض الـ WebView لإخفاء كل شيء يعطي طابع المتصفح
                var settings = posWebView.CoreWebView2.Settings;
                settings.IsStatusBarEnabled = false;
                settings.AreDefaultContextMenusEnabled = false;
                settings.AreDevToolsEnabled = false;
                settings.IsZoomControlEnabled = false;

                // حقن متغيرات جافا سكريبت لتحديد أننا Desktop POS
                await posWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"
                    window.isFalafelDesktopPOS = true;
                    window.falafelDesktopVersion = '1.0.0';
                    console.log('🍔 QuaneBex Desktop Shell Active!');
                ");

                // الاستماع لرسائل الـ JS Bridge
                posWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

                // تغيير حالة الاتصال في الـ UI
                posWebView.NavigationStarting += PosWebView_NavigationStarting;
                // The handlers are attached before NavigateToConfiguredUrl, so the first
                // navigation already updates the status text and hides the overlay.
                posWebView.NavigationCompleted += PosWebView_NavigationCompleted;

                NavigateToConfiguredUrl();
            }
            catch (Exception ex)
            {
                // On failure the overlay is hidden so the error box is not left behind a loading
                // screen, and the window stays open with no page.
                LoadingOverlay.Visibility = Visibility.Collapsed;
                MessageBox.Show($"خطأ في تشغيل محرك العرض:\n{ex.Message}", "خطأ تشغيل", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// An empty or whitespace ServerUrl falls back to the built-in address. Setting Source
        /// starts a navigation that raises NavigationStarting and then NavigationCompleted. At
        /// startup, a value that new Uri rejects is caught by InitializeWebViewAsync.
        /// </summary>
        private void NavigateToConfiguredUrl()
        {
            var config = ConfigManager.Current;
            string baseUrl = config.ServerUrl;
            
            if (string.IsNullOrWhiteSpace(baseUrl))
                baseUrl = "https://pos-server.example/pos.php";

            TxtUrlDisplay.Text = baseUrl;
            posWebView.Source = new Uri(baseUrl);
        }

        /// <summary>
        /// Raised for every navigation, including reloads, so the dot turns amber each time.
        /// </summary>
        private void PosWebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            TxtStatus.Text = "جاري تحميل شاشة الكاشير...";
            StatusDot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 158, 11)); // Amber
        }

        /// <summary>
        /// Whatever the result, the overlay is hidden after the first navigation ends. The dot
        /// turns green on success and red on failure, for example when the server cannot be
        /// reached.
        /// </summary>
        private void PosWebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
            if (e.IsSuccess)
            {
                TxtStatus.Text = "متصل بالسيرفر ✅";
                StatusDot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129)); // Emerald
            }
            else
            {
                TxtStatus.Text = "خطأ في الاتصال ❌";
                StatusDot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68)); // Red
            }
        }

        // -----------------------------------------------------------------
        // JS BRIDGE HANDLER
        // -----------------------------------------------------------------
        private async void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A message the page posted as a plain string arrives as a JSON string literal,
                // which fails to deserialize into WebBridgeMessage and lands in the catch.
                string json = e.WebMessageAsJson;
                if (string.IsNullOrWhiteSpace(json)) return;

                // System.Text.Json matches property names case-sensitively by default, so the page
                // must send type, order and open_drawer exactly as spelled.
                var msg = JsonSerializer.Deserialize<WebBridgeMessage>(json);
                if (msg == null) return;

                // With {"type":"print_order","order":{...}} and no open_drawer, the ?? makes it
                // true and the drawer opens. Sending "open_drawer":false prints without opening
                // the drawer.
                if (msg.type == "print_order" && msg.order != null)
                {
                    bool shouldOpenDrawer = msg.open_drawer ?? true;
                    await OrderPrintDispatcher.DispatchOrderPrintAsync(msg.order, shouldOpenDrawer);
                }
                else if (msg.type == "open_drawer")
                {
                    OrderPrintDispatcher.OpenCashDrawerOnly();
                }
                else if (msg.type == "open_settings")
                {
                    // Dispatcher.Invoke runs the PIN and settings dialogs synchronously on the UI
                    // thread.
                    this.Dispatcher.Invoke(PromptAndOpenSettings);
                }
            }
            catch (Exception ex)
            {
                // Message types that match none of the branches are ignored, and errors are only
                // written to the console, with no reply sent to the page.
                Console.WriteLine($"Error handling web message: {ex.Message}");
            }
        }

        // -----------------------------------------------------------------
        // KIOSK SECURITY / ADMIN ACCESS
        // -----------------------------------------------------------------
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl + Shift + S => Admin Settings
            if (e.Key == Key.S && ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift)))
            {
                // The mask only tests Control and Shift, so Ctrl+Shift+Alt+S also matches.
                PromptAndOpenSettings();
                e.Handled = true;
            }
            // F5 => Reload
            else if (e.Key == Key.F5)
            {
                // Reload fetches the current page again rather than the configured URL, and the
                // navigation handlers fire again.
                posWebView.Reload();
                e.Handled = true;
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Outside kiosk mode a close always proceeds with no PIN.
            if (!_isClosingFromAuth)
            {
                // منع الإغلاق التلقائي، يجب التحقق من مدير النظام
                if (ConfigManager.Current.IsKioskMode)
                {
                    var pin = new Views.PinDialog();
                    // ShowDialog blocks until the dialog closes, and a cancelled or escaped dialog
                    // leaves IsAuthenticated false, which cancels the close.
                    pin.ShowDialog();
                    if (!pin.IsAuthenticated)
                    {
                        e.Cancel = true;
                        return;
                    }
                    _isClosingFromAuth = true;
                }
            }
        }

        /// <summary>
        /// The settings window opens only after a passed PIN check. The frame and URL are reapplied
        /// only when it reports SettingsChanged, and that navigation reloads the page from the
        /// possibly new address.
        /// </summary>
        private void PromptAndOpenSettings()
        {
            var pin = new Views.PinDialog();
            pin.ShowDialog();
            if (pin.IsAuthenticated)
            {
                var win = new Views.SettingsWindow();
                win.ShowDialog();
                if (win.SettingsChanged)
                {
                    ApplyKioskMode();
                    NavigateToConfiguredUrl();
                }
            }
        }

        // Buttons handlers
        private void OpenSettings_Click(object sender, RoutedEventArgs e) => PromptAndOpenSettings();
        /// <summary>
        /// Makes the same drawer call as the bridge's open_drawer message.
        /// </summary>
        private void OpenCashDrawer_Click(object sender, RoutedEventArgs e) => OrderPrintDispatcher.OpenCashDrawerOnly();
        private void Reload_Click(object sender, RoutedEventArgs e) => posWebView.Reload();
        private void ExitApp_Click(object sender, RoutedEventArgs e)
        {
            var pin = new Views.PinDialog();
            pin.ShowDialog();
            if (pin.IsAuthenticated)
            {
                _isClosingFromAuth = true;
                // Shutdown raises this window's Closing event, which is why the flag is set first:
                // otherwise the kiosk check would ask for the PIN a second time.
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
