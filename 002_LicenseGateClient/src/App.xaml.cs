using System.Windows;

namespace LicenseGate.Client;

/// <summary>
/// Démarrage du client.
/// </summary>
public partial class App : Application
{
}
