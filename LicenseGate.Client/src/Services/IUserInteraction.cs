using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Dialogues avec l'utilisateur.
/// </summary>
public interface IUserInteraction
{
    /// <summary>Vrai si l'utilisateur confirme le lancement.</summary>
    bool ConfirmLaunch(LaunchConfirmation confirmation);

    /// <summary>Affiche une alerte.</summary>
    void ShowAlert(string title, string message);
}
