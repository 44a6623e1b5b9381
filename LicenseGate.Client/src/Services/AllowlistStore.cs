using LicenseGate.Shared.Allowlist;

namespace LicenseGate.Client.Services;

/// <summary>
/// Lecture à chaque appel : la liste n'est pas gardée en cache, une nouvelle
/// version est donc prise en compte sans redémarrage.
/// </summary>
public sealed class AllowlistStore : IAllowlistStore
{
    /// <summary>
    /// The allowlist file name is fixed, and the file sits in the given application directory.
    /// </summary>
    public AllowlistStore(string applicationDirectory)
    {
        this.FilePath = Path.Combine(applicationDirectory, "programs.allowlist.json");
    }

    public string FilePath { get; }

    /// <summary>
    /// The file is read again on each call.
    /// </summary>
    public Task<ProgramAllowlist> LoadAsync(CancellationToken cancellationToken)
    {
        return ProgramAllowlist.LoadAsync(this.FilePath, cancellationToken);
    }
}
