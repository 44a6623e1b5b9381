/*
 * Talks to a license server over HTTP to list the programs a license key grants and to stream one
 * program into a caller-supplied stream. Both calls POST the key as JSON and map the HTTP status
 * to a RemoteOutcome before touching the body. Network failures become ServerUnavailable instead
 * of exceptions. Listing keeps only entries whose name, hash and size pass local checks.
 * Downloading requires a hex SHA-256 header, may decode a content key and caps the body size. It
 * returns the declared hash and key without checking the written bytes against them.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.DTOs;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>
/// Résultat de la récupération de la liste des programmes licenciés.
/// </summary>
public sealed record RemoteListResult(
    RemoteOutcome Outcome,
    IReadOnlyList<RemoteProgram> Programs);

/// <summary>
/// Résultat du téléchargement d’un programme : le SHA-256 annoncé par le serveur accompagne
/// le flux, avec la clé de contenu éventuelle.
/// </summary>
public sealed record RemoteDownloadResult(
    RemoteOutcome Outcome,
    string? DeclaredSha256,
    byte[]? ContentKey = null);

/// <summary>
/// Implémentation sur <see cref="HttpClient"/>. Les erreurs réseau et les réponses invalides
/// sont converties en <see cref="RemoteOutcome"/>.
/// </summary>
public sealed class RemoteProgramsClient : IRemoteProgramsClient
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching, shared by request
    /// serialization and response parsing in both calls.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Bounds each listed program's size and, plus the cipher overhead, the raw download body.
    /// </summary>
    private const long MaxProgramSizeBytes = ProgramFileNames.MaxSizeBytes;

    private readonly HttpClient m_httpClient;
    private readonly ILogger<RemoteProgramsClient> m_logger;

    /// <summary>
    /// Initialise le client.
    /// </summary>
    /// <param name="httpClient">Client HTTP.</param>
    /// <param name="logger">Journalisation structurée.</param>
    public RemoteProgramsClient(HttpClient httpClient, ILogger<RemoteProgramsClient> logger)
    {
        m_httpClient = httpClient;
        m_logger = logger;
    }

    /// <inheritdoc />
    public async Task<RemoteListResult> ListAsync(string licenseKey, CancellationToken cancellationToken)
    {
        try
        {
            using HttpResponseMessage response = await m_httpClient.PostAsJsonAsync(
                "/api/license/programs",
                new LicensedProgramsRequest { Key = licenseKey },
                JsonOptions,
                cancellationToken).ConfigureAwait(false);

            // The status is mapped first, so bodies of error responses are never parsed.
            RemoteOutcome outcome = Map(response.StatusCode);
            if (outcome != RemoteOutcome.Ok)
            {
                return new RemoteListResult(outcome, Array.Empty<RemoteProgram>());
            }

            List<ProgramInfoResponse>? items = await response.Content
                .ReadFromJsonAsync<List<ProgramInfoResponse>>(JsonOptions, cancellationToken)
                .ConfigureAwait(false);
            // A body holding the JSON literal null deserializes to null rather than throwing.
            if (items is null)
            {
                return new RemoteListResult(RemoteOutcome.InvalidResponse, Array.Empty<RemoteProgram>());
            }

            var programs = new List<RemoteProgram>();
            foreach (ProgramInfoResponse item in items)
            {
                // SizeBytes is nullable: "is not > 0" rejects null, zero and negative sizes in one
                // test, so .Value below cannot fail.
                if (!ProgramFileNames.IsValid(item.FileName) || !IsSha256(item.Sha256) ||
                    item.SizeBytes is not > 0 || item.SizeBytes > MaxProgramSizeBytes)
                {
                    continue; // entrée ignorée : jamais proposée au téléchargement
                }

                // The hash is lowercased for uniform comparison, and a missing upload time becomes
                // DateTimeOffset.MinValue.
                programs.Add(new RemoteProgram(
                    item.FileName,
                    item.Sha256.ToLowerInvariant(),
                    item.SizeBytes.Value,
                    item.UploadedAtUtc ?? DateTimeOffset.MinValue));
            }

            return new RemoteListResult(RemoteOutcome.Ok, programs);
        }
        catch (Exception ex) when (IsTransient(ex, cancellationToken))
        {
            // A cancellation the caller requested is not transient and propagates; one with the
            // token still uncancelled, such as an HttpClient timeout, is reported here as
            // unavailable.
            m_logger.LogWarning("Liste des programmes : serveur injoignable ({ExceptionType}).", ex.GetType().Name);
            return new RemoteListResult(RemoteOutcome.ServerUnavailable, Array.Empty<RemoteProgram>());
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException)
        {
            // Covers malformed JSON and content the JSON reader refuses; other exceptions
            // propagate.
            return new RemoteListResult(RemoteOutcome.InvalidResponse, Array.Empty<RemoteProgram>());
        }
    }

    /// <inheritdoc />
    public async Task<RemoteDownloadResult> DownloadAsync(
        string licenseKey,
        string fileName,
        Stream destination,
        CancellationToken cancellationToken)
    {
        try
        {
            // The request is built by hand because HttpCompletionOption.ResponseHeadersRead needs
            // SendAsync. It returns once headers arrive, so rejected responses never pull the
            // body.
            using var request = new HttpRequestMessage(HttpMethod.Post, "/api/license/programs/download");
            request.Content = JsonContent.Create(
                new ProgramDownloadRequest { Key = licenseKey, FileName = fileName }, options: JsonOptions);

            using HttpResponseMessage response = await m_httpClient
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);

            RemoteOutcome outcome = Map(response.StatusCode);
            if (outcome != RemoteOutcome.Ok)
            {
                return new RemoteDownloadResult(outcome, null);
            }

            // Only the first value of the header is used; a missing header gives null, which
            // IsSha256 rejects.
            string? declared = response.Headers.TryGetValues("X-Content-SHA256", out IEnumerable<string>? hashValues)
                ? hashValues.FirstOrDefault()
                : null;
            if (!IsSha256(declared))
            {
                return new RemoteDownloadResult(RemoteOutcome.InvalidResponse, null);
            }

            // Clé de contenu : présente mais illisible ⇒ on refuse de déchiffrer.
            byte[]? contentKey = null;
            // An absent or empty header leaves contentKey null and the download continues
            // unencrypted; only a non-empty value that fails decoding rejects the response.
            if (response.Headers.TryGetValues("X-LicenseGate-Content-Key", out IEnumerable<string>? keyValues)
                && keyValues.FirstOrDefault() is { Length: > 0 } keyB64
                && !TryDecodeKey(keyB64, out contentKey))
            {
                return new RemoteDownloadResult(RemoteOutcome.InvalidResponse, null);
            }

            // Plafond du corps brut : l'en-tête de longueur seul est ignorable par un peer
            // malveillant, donc contrôle dur pendant le flux.
            const long maxBody = MaxProgramSizeBytes + ProgramCipher.Overhead;
            // The pattern is false when ContentLength is null, as with chunked bodies, which then
            // rely solely on the running count in the loop.
            if (response.Content.Headers.ContentLength is > maxBody)
            {
                return new RemoteDownloadResult(RemoteOutcome.InvalidResponse, null);
            }

            await using Stream body = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);

            // Copies in 81920-byte chunks, counting bytes so the cap holds whatever the headers
            // claimed.
            byte[] buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await body.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                total += read;
                // Checked before writing, so no byte past the cap reaches destination. Earlier
                // chunks stay written, and the caller owns that partial content. Example: with the
                // cap at N, a chunk taking total to N+1 returns InvalidResponse without being
                // written.
                if (total > maxBody)
                {
                    return new RemoteDownloadResult(RemoteOutcome.InvalidResponse, null); // corps hors borne
                }
                await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            }

            // declared is non-null here because IsSha256 passed above.
            return new RemoteDownloadResult(RemoteOutcome.Ok, declared.ToLowerInvariant(), contentKey);
        }
        catch (Exception ex) when (IsTransient(ex, cancellationToken))
        {
            m_logger.LogWarning("Téléchargement : serveur injoignable ou interrompu ({ExceptionType}).", ex.GetType().Name);
            return new RemoteDownloadResult(RemoteOutcome.ServerUnavailable, null);
        }
    }

    /// <summary>
    /// Décode la clé de contenu (Base64 de 32 octets exactement) ; refuse les formats
    /// alternatifs et toute longueur incorrecte.
    /// </summary>
    private static bool TryDecodeKey(string value, out byte[]? key)
    {
        // key stays null on every failure path.
        key = null;
        try
        {
            byte[] raw = Convert.FromBase64String(value);
            // Valid Base64 of the wrong decoded length is rejected just like malformed text.
            if (raw.Length != ProgramCipher.KeySize)
            {
                return false;
            }
            key = raw;
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static bool IsTransient(Exception ex, CancellationToken cancellationToken)
    {
        // Example: an IOException from a dropped connection is transient; an
        // OperationCanceledException whose token is cancelled is not.
        return ex is HttpRequestException or IOException
            || ex is OperationCanceledException && !cancellationToken.IsCancellationRequested;
    }

    private static bool IsSha256(string? value)
    {
        // Uri.IsHexDigit accepts both cases, so uppercase hashes pass and are lowercased by
        // callers of this check.
        return value is { Length: 64 } && value.All(Uri.IsHexDigit);
    }

    /// <summary>
    /// 200 ⇒ Ok ; 400/403 ⇒ LicenseRefused ; 404 ⇒ NotFound ; 429 ⇒ RateLimited ;
    /// 5xx ⇒ ServerUnavailable ; autres (dont 401/402) ⇒ InvalidResponse.
    /// </summary>
    private static RemoteOutcome Map(HttpStatusCode status)
    {
        // Any status not listed, including 2xx codes other than 200 (such as 204) and 3xx
        // redirects, ends as InvalidResponse.
        if (status == HttpStatusCode.OK)
        {
            return RemoteOutcome.Ok;
        }
        if (status is HttpStatusCode.BadRequest or HttpStatusCode.Forbidden)
        {
            return RemoteOutcome.LicenseRefused;
        }
        if (status == HttpStatusCode.NotFound)
        {
            return RemoteOutcome.NotFound;
        }
        if (status == HttpStatusCode.TooManyRequests)
        {
            return RemoteOutcome.RateLimited;
        }
        if ((int)status >= 500)
        {
            return RemoteOutcome.ServerUnavailable;
        }
        return RemoteOutcome.InvalidResponse;
    }
}
