using System.Text.Json;
using System.Text.Json.Serialization;
using LicenseGate.Shared.Hashing;

namespace LicenseGate.Shared.Allowlist;

/// <summary>
/// Un programme "publié" : le serveur accepte de le distribuer s'il porte cette empreinte
/// (la liste blanche est tenue par l'administration).
/// </summary>
public sealed class AllowlistEntry
{
    public required string FileName { get; init; }

    /// <summary>SHA-256 en majuscules hexadécimales, 64 caractères.</summary>
    public required string Sha256 { get; init; }

    public DateTimeOffset AddedAtUtc { get; init; }

    public string? Notes { get; init; }
}

/// <summary>
/// La liste blanche des programmes distribuables. Partagée car serveur et administrateur
/// lisent le même fichier JSON : un seul format, un seul jeu d'invariants.
/// L'appelant fournit le chemin ; le fichier est créé à la première publication.
/// </summary>
public sealed class ProgramAllowlist
{
    public const string FileName = "programs.allowlist.json";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        // Un Notes null n'alourdit pas le fichier édité ou versionné à la main.
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public List<AllowlistEntry> Programs { get; init; } = new();

    public AllowlistEntry? Find(string fileName) =>
        Programs.FirstOrDefault(p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase));

    /// <summary>Ajoute ou remplace l'entrée du même nom (comparaison insensible à la casse).</summary>
    public void Upsert(AllowlistEntry entry)
    {
        if (!FileSha256.IsValidHex(entry.Sha256))
            throw new ArgumentException("Le SHA-256 doit comporter 64 caractères hexadécimaux.", nameof(entry));

        Programs.RemoveAll(p => string.Equals(p.FileName, entry.FileName, StringComparison.OrdinalIgnoreCase));
        Programs.Add(entry);
        Programs.Sort((a, b) => string.Compare(a.FileName, b.FileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Retire l'entrée ; vrai si elle existait.</summary>
    public bool Remove(string fileName) =>
        Programs.RemoveAll(p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase)) > 0;

    /// <summary>
    /// Charge la liste depuis le disque. Fichier absent = liste vide (aucun programme encore
    /// publié) ; JSON illisible ou entrée invalide = exception.
    /// </summary>
    public static async Task<ProgramAllowlist> LoadAsync(string path, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(path))
            return new ProgramAllowlist();

        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 4096, useAsync: true);

        var loaded = await JsonSerializer.DeserializeAsync<ProgramAllowlist>(stream, JsonOptions, cancellationToken)
                         .ConfigureAwait(false)
                     ?? throw new JsonException("Liste blanche vide.");

        if (loaded.Programs.Any(p => string.IsNullOrWhiteSpace(p.FileName) || !FileSha256.IsValidHex(p.Sha256)))
            throw new JsonException("Entrée de liste blanche invalide.");

        return loaded;
    }

    /// <summary>
    /// Écrit la liste via fichier temporaire puis rename : une publication interrompue laisse
    /// l'ancien fichier intact au lieu d'un JSON tronqué.
    /// </summary>
    public async Task SaveAsync(string path, CancellationToken cancellationToken = default)
    {
        string temporary = path + ".tmp";

        await using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None,
                         bufferSize: 4096, useAsync: true))
        {
            await JsonSerializer.SerializeAsync(stream, this, JsonOptions, cancellationToken).ConfigureAwait(false);
        }

        File.Move(temporary, path, overwrite: true);
    }
}
