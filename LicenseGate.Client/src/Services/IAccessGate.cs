using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Décisions d'accès : validation de la licence, puis autorisation de lancement.
/// </summary>
public interface IAccessGate
{
    /// <summary>Valide la clé auprès du serveur.</summary>
    Task<AccessDecision> VerifyLicenseAsync(string key, CancellationToken cancellationToken);

    /// <summary>
    /// Revalide la clé, obtient et vérifie le programme, puis demande un jeton de lancement.
    /// L'appelant dispose l'autorisation rendue.
    /// </summary>
    Task<LaunchAuthorization> AuthorizeLaunchAsync(string key, ProgramEntry program, CancellationToken cancellationToken);
}
