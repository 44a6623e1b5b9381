using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Contrôle d'identité local d'un programme.
/// </summary>
public interface IProgramVerifier
{
    /// <summary>Vérifie l'exécutable du programme.</summary>
    Task<ExecutableVerification> VerifyAsync(ProgramEntry program, CancellationToken cancellationToken);

    /// <summary>
    /// Vérification avec la clé de licence ; par défaut, identique à la
    /// vérification sans clé.
    /// </summary>
    public Task<ExecutableVerification> VerifyAsync(ProgramEntry program, string? licenseKey, CancellationToken cancellationToken)
    {
        // By default the key is dropped. AccessGate always calls this overload, so a verifier that
        // needs the key must override it.
        return VerifyAsync(program, cancellationToken);
    }
}
