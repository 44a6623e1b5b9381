using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Lancement d'un programme autorisé.
/// </summary>
public interface IProgramLauncher
{
    /// <summary>
    /// Lance l'exécutable vérifié. Le lanceur devient propriétaire de l'autorisation et la
    /// libère à la fin du processus, ou aussitôt s'il ne peut pas démarrer.
    /// </summary>
    LaunchResult Launch(LaunchAuthorization authorization);
}
