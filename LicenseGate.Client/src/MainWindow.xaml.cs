using System.Windows;

namespace LicenseGate.Client;

/// <summary>
/// Fenêtre principale ; tout passe par les liaisons au <see cref="ViewModels.MainViewModel"/>.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
