using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Programmes proposés.
/// </summary>
public interface IProgramCatalog
{
    /// <summary>Catalogue pour la clé donnée ; par défaut, le catalogue complet.</summary>
    public Task<IReadOnlyList<ProgramEntry>> ScanAsync(string licenseKey, CancellationToken cancellationToken)
    {
        // By default the key is ignored, so catalogues without per-key filtering return
        // everything.
        return ScanAsync(cancellationToken);
    }

    /// <summary>Catalogue des programmes disponibles.</summary>
    Task<IReadOnlyList<ProgramEntry>> ScanAsync(CancellationToken cancellationToken);
}
