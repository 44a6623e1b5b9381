/*
 * Sends license and program administration calls to a server, with the admin key header attached
 * to every request. Each public method makes one request and passes the response to ReadAsync.
 * ReadAsync deserializes the JSON body on success, or throws AdminApiException with a message
 * chosen by status code. Program upload reads the whole stream into memory, hashes and encrypts it
 * locally, then posts the ciphertext. The hash, plain size and content key travel in headers. The
 * client owns its HttpClient, so callers dispose it when done.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.DTOs;

namespace LicenseGate.Shared.Admin;

/// <summary>Erreur lisible remontée par l'API d'administration.</summary>
public sealed class AdminApiException(string message) : Exception(message);

/// <summary>
/// Client de l'API d'administration (clé secrète via <see cref="LicenseConstants.AdminKeyHeader"/>) :
/// gestion des licences ET des programmes.
/// </summary>
public sealed class AdminApiClient : IDisposable
{
    private readonly HttpClient _http;

    public AdminApiClient(Uri baseAddress, string adminKey, TimeSpan? timeout = null)
    {
        // The base address is checked before any HttpClient exists, so a refused URL leaves
        // nothing to dispose.
        if (!ApiUrlPolicy.IsAllowed(baseAddress.ToString()))
        {
            throw new ArgumentException(
                "L'URL de l'API doit être en HTTPS (ou http://localhost pour un serveur local).", nameof(baseAddress));
        }

        // With redirects off, a 3xx response comes back as is. It is not a success code, so
        // ReadAsync reports it through its default branch, for example "Erreur HTTP 302 : …".
        _http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false })
        {
            BaseAddress = baseAddress,
            Timeout = timeout ?? TimeSpan.FromSeconds(15),
        };
        // The key is set once on the default headers, so every request from this instance carries
        // it without per-call code.
        _http.DefaultRequestHeaders.Add(LicenseConstants.AdminKeyHeader, adminKey);
    }

    /// <summary>Crée une licence.</summary>
    public async Task<CreateLicenseResponse> CreateAsync(CreateLicenseRequest request, CancellationToken cancellationToken)
    {
        using var response = await _http.PostAsJsonAsync("/api/license/create", request, cancellationToken);
        return await ReadAsync<CreateLicenseResponse>(response, cancellationToken);
    }

    /// <summary>Révoque une licence.</summary>
    public async Task<RevokeLicenseResponse> RevokeAsync(Guid licenseId, CancellationToken cancellationToken)
    {
        using var response = await _http.PostAsJsonAsync("/api/license/revoke",
            new RevokeLicenseRequest { LicenseId = licenseId }, cancellationToken);
        return await ReadAsync<RevokeLicenseResponse>(response, cancellationToken);
    }

    /// <summary>État détaillé des postes d'une licence.</summary>
    public async Task<LicenseStatusResponse> StatusAsync(Guid licenseId, CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync(ApiRoutes.Status(licenseId), cancellationToken);
        return await ReadAsync<LicenseStatusResponse>(response, cancellationToken);
    }

    /// <summary>Liste des licences.</summary>
    public async Task<IReadOnlyList<LicenseStatusResponse>> ListAsync(CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync("/api/license/list", cancellationToken);
        return await ReadAsync<List<LicenseStatusResponse>>(response, cancellationToken);
    }

    /// <summary>Liste des programmes de l'API.</summary>
    public async Task<IReadOnlyList<ProgramInfoResponse>> ListProgramsAsync(CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync("/api/programs", cancellationToken);
        return await ReadAsync<List<ProgramInfoResponse>>(response, cancellationToken);
    }

    /// <summary>
    /// Envoie un programme chiffré. Le SHA-256 du binaire en clair est calculé côté client
    /// et transmis dans l'en-tête <c>X-Content-SHA256</c>.
    /// </summary>
    public async Task<ProgramInfoResponse> UploadProgramAsync(
        string fileName, Stream content, CancellationToken cancellationToken)
    {
        using var plain = new MemoryStream();
        // The whole stream is buffered because both the hash and the encryption need the complete
        // byte array.
        await content.CopyToAsync(plain, cancellationToken);
        var bytes = plain.ToArray();

        // The hash covers the plain bytes, not the ciphertext. It is written as 64 lowercase hex
        // characters.
        var sha256 = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        var encrypted = ProgramCipher.Encrypt(bytes, out var key);

        using var body = new ByteArrayContent(encrypted);
        body.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        body.Headers.Add("X-Content-SHA256", sha256);
        // Invariant culture keeps the size as plain digits whatever the machine's locale.
        body.Headers.Add("X-LicenseGate-Plain-Size", bytes.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
        body.Headers.Add("X-LicenseGate-Content-Key", Convert.ToBase64String(key));

        using var response = await _http.PostAsync(
            "/api/programs?fileName=" + Uri.EscapeDataString(fileName), body, cancellationToken);
        return await ReadAsync<ProgramInfoResponse>(response, cancellationToken);
    }

    /// <summary>Supprime un programme.</summary>
    public async Task DeleteProgramAsync(string fileName, CancellationToken cancellationToken)
    {
        using var response = await _http.PostAsJsonAsync("/api/programs/delete",
            new DeleteProgramRequest { FileName = fileName }, cancellationToken);
        // Both 204 and 404 count as done, so deleting a program that is already absent does not
        // throw. Through ReadAsync, a 404 would instead raise the "introuvable" error.
        if (response.StatusCode is HttpStatusCode.NoContent or HttpStatusCode.NotFound)
        {
            return;
        }

        // Any other status goes through ReadAsync so that failures surface as AdminApiException
        // with the usual messages.
        await ReadAsync<object>(response, cancellationToken);
    }

    public void Dispose() => _http.Dispose();

    private static string? ErrorMessage(string json)
    {
        try
        {
            // Web defaults match property names case-insensitively. A body that is not valid JSON
            // yields null, and the caller then uses its generic text.
            return JsonSerializer.Deserialize<ErrorResponse>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web))?.Message;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            // A success body that deserializes to null, such as the literal "null", is turned into
            // an exception rather than returned.
            return await response.Content.ReadFromJsonAsync<T>(cancellationToken)
                ?? throw new AdminApiException("Réponse vide du serveur.");
        }

        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        // Only 400 uses the server's own message. Codes not listed here show the numeric status
        // followed by the raw response body.
        var detail = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => "Clé d'administration refusée.",
            HttpStatusCode.ServiceUnavailable => "Administration désactivée ou serveur indisponible.",
            HttpStatusCode.NotFound => "Élément introuvable sur le serveur (serveur à mettre à jour ?).",
            HttpStatusCode.RequestEntityTooLarge => "Fichier trop volumineux (200 Mo maximum).",
            HttpStatusCode.BadRequest => ErrorMessage(json) ?? "Requête refusée par le serveur.",
            HttpStatusCode.TooManyRequests => "Trop de requêtes, réessayez plus tard.",
            _ => $"Erreur HTTP {(int)response.StatusCode} : {json}",
        };
        throw new AdminApiException(detail);
    }
}
