using System.Windows;

namespace QuaneBex;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
