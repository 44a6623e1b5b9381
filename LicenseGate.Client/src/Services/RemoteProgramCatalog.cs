using LicenseGate.Client.Models;

namespace LicenseGate.Client.Services;

/// <summary>
/// Catalogue tenu par le serveur : seuls les programmes que la licence permet de télécharger.
/// </summary>
public sealed class RemoteProgramCatalog : IProgramCatalog
{
    private readonly IRemoteProgramsClient _client;

    public RemoteProgramCatalog(IRemoteProgramsClient client)
    {
        _client = client;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ProgramEntry>> ScanAsync(string licenseKey, CancellationToken cancellationToken)
    {
        RemoteListResult result = await _client.ListAsync(licenseKey, cancellationToken).ConfigureAwait(false);
        if (result.Outcome != RemoteOutcome.Ok)
        {
            return Array.Empty<ProgramEntry>();
        }

        // The server lists only the programs it distributes, hence Allowlisted.
        return result.Programs
            .Select(p => new ProgramEntry(p.FileName, p.SizeBytes, p.UploadedAtUtc, p.Sha256, ProgramTrust.Allowlisted))
            .ToList();
    }

    /// <summary>Sans clé, le serveur ne propose rien.</summary>
    public Task<IReadOnlyList<ProgramEntry>> ScanAsync(CancellationToken cancellationToken)
        => Task.FromResult<IReadOnlyList<ProgramEntry>>(Array.Empty<ProgramEntry>());
}
