/*
 * A plain holder for one kitchen printer's settings, with defaults of port 9100, enabled, and
 * empty strings so no text property starts null.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using QuaneBex.Services;

namespace QuaneBex.Views
{
    public class KitchenPrinterViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string IpAddress { get; set; } = "";
        public int Port { get; set; } = 9100;
        public bool IsEnabled { get; set; } = true;
        public string TargetCategoriesString { get; set; } = "";
    }
}
