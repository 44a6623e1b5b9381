using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Client des endpoints de licence du serveur. Couche transport uniquement :
/// aucune décision d'accès n'y est prise.
/// </summary>
public interface ILicenseApiClient
{
    /// <summary>
    /// Interroge le serveur. Ne lève jamais pour un refus métier ou un incident
    /// transport : le résultat porte l'issue de la validation.
    /// </summary>
    Task<LicenseCheckResult> ValidateAsync(string key, CancellationToken cancellationToken);

    /// <summary>
    /// Demande un jeton de lancement pour l'exécutable vérifié. L'implémentation
    /// par défaut renvoie <see cref="LaunchTokenResult.NotSupported"/>.
    /// </summary>
    public Task<LaunchTokenResult> CreateLaunchTokenAsync(string key, string programSha256, CancellationToken cancellationToken)
    {
        // With this default, no token is issued, and AccessGate then launches without one. HTTP
        // implementations override it.
        return Task.FromResult(LaunchTokenResult.NotSupported);
    }
}
