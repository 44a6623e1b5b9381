using LicenseGate.Shared.Allowlist;

namespace LicenseGate.Client.Services;

/// <summary>
/// Accès à la liste blanche des programmes.
/// </summary>
public interface IAllowlistStore
{
    /// <summary>Chemin du fichier de liste blanche.</summary>
    string FilePath { get; }

    /// <summary>Charge la liste depuis le disque.</summary>
    Task<ProgramAllowlist> LoadAsync(CancellationToken cancellationToken);
}
