// Stand-in du serveur de licences : tout est gardé en mémoire, rien ne survit à l'arrêt.
using System.Collections.Concurrent;
using LicenseGate.Shared.DTOs;

namespace LicenseGate.Stubs.LicenseServer;

/// <summary>Une licence créée ; la clé n'est pas gardée, aucune validation ne l'accepte.</summary>
public sealed class StoredLicense
{
    public required Guid LicenseId { get; init; }
    public required DateTimeOffset CreatedAtUtc { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public DateTimeOffset? RevokedAtUtc { get; set; }
    public int? DeviceLimit { get; init; }
    public required string CreatedBy { get; init; }
    public string? Notes { get; init; }
}

/// <summary>Licences et programmes publiés.</summary>
public sealed class InMemoryStore
{
    public ConcurrentDictionary<Guid, StoredLicense> Licenses { get; } = new();

    /// <summary>Métadonnées des programmes, par nom insensible à la casse.</summary>
    public ConcurrentDictionary<string, ProgramInfoResponse> Programs { get; } = new(StringComparer.OrdinalIgnoreCase);
}
