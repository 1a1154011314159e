/*
 * A modal PIN gate: callers open it with ShowDialog and then read IsAuthenticated, which becomes
 * true only when the trimmed entry equals the configured manager PIN. Enter or the confirm button
 * checks the entry, while Escape or cancel closes the dialog with the flag left false. A wrong
 * entry keeps the dialog open, clears the box and puts focus back for another try.
 */
using System.Windows;
using System.Windows.Input;
using QuaneBex.Services;

namespace QuaneBex.Views
{
    public partial class PinDialog : Window
    {
        public bool IsAuthenticated { get; private set; } = false;

        public PinDialog()
        {
            InitializeComponent();
            this.Loaded += (s, e) => TxtPin.Focus();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e) => Verify();

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsAuthenticated = false;
            this.Close();
        }

        private void TxtPin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Verify();
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void Verify()
        {
            var enteredPin = TxtPin.Password.Trim();
            // A null ManagerPin falls back to a built-in PIN, and the comparison below is exact
            // and case-sensitive.
            var correctPin = ConfigManager.Current.ManagerPin ?? "1234";

            if (enteredPin == correctPin)
            {
                IsAuthenticated = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("رمز PIN غير صحيح! يرجى إعادة المحاولة.", "خطأ في التحقق", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtPin.Password = "";
                TxtPin.Focus();
            }
        }
    }
}
