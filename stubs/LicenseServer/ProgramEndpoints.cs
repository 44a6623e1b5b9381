// Stand-in du serveur de licences : routes d'administration des programmes, en mémoire. Le
// programme reçu est déchiffré et contrôlé, puis seules ses métadonnées sont gardées : aucun
// téléchargement n'est jamais servi.
using System.Globalization;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Hashing;

namespace LicenseGate.Stubs.LicenseServer;

public static class ProgramEndpoints
{
    private const long MaxBodyBytes = ProgramFileNames.MaxSizeBytes + ProgramCipher.Overhead;

    public static void Map(RouteGroupBuilder admin)
    {
        admin.MapGet(ApiRoutes.Programs, (InMemoryStore store) =>
            Results.Ok(store.Programs.Values.OrderBy(p => p.FileName, StringComparer.OrdinalIgnoreCase).ToList()));

        admin.MapPost(ApiRoutes.Programs, async (HttpRequest request, string? fileName, InMemoryStore store,
            TimeProvider time, CancellationToken cancellationToken) =>
        {
            if (!ProgramFileNames.IsValid(fileName))
            {
                return LicenseServerApp.BadRequest("Nom de programme invalide.");
            }

            string sha256 = request.Headers[ApiRoutes.Sha256Header].ToString();
            var key = new byte[ProgramCipher.KeySize];
            if (!FileSha256.IsValidHex(sha256)
                || !long.TryParse(request.Headers[ApiRoutes.PlainSizeHeader], NumberStyles.None,
                    CultureInfo.InvariantCulture, out long plainSize)
                || !Convert.TryFromBase64String(request.Headers[ApiRoutes.ContentKeyHeader].ToString(), key,
                    out int keyLength)
                || keyLength != ProgramCipher.KeySize)
            {
                return LicenseServerApp.BadRequest("En-têtes du programme absents ou invalides.");
            }

            // Kestrel's body limit is raised to the same bound, so a longer body fails while read.
            if (request.ContentLength > MaxBodyBytes)
            {
                return LicenseServerApp.Error(StatusCodes.Status413PayloadTooLarge, "too_large", "Fichier trop volumineux.");
            }

            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body, cancellationToken);
            if (!ProgramCipher.TryDecrypt(body.ToArray(), key, out byte[] plain)
                || plain.LongLength != plainSize
                || !FileSha256.HexEquals(sha256, await FileSha256.ComputeHexAsync(new MemoryStream(plain), cancellationToken)))
            {
                return LicenseServerApp.BadRequest("Le programme reçu ne correspond pas à sa taille ou à son empreinte.");
            }

            var program = new ProgramInfoResponse
            {
                FileName = fileName,
                Sha256 = sha256.ToUpperInvariant(),
                SizeBytes = plainSize,
                UploadedAtUtc = time.GetUtcNow(),
            };
            // A program of the same name is replaced.
            store.Programs[fileName!] = program;
            return Results.Ok(program);
        });

        admin.MapPost(ApiRoutes.ProgramDelete, (DeleteProgramRequest request, InMemoryStore store) =>
        {
            if (LicenseServerApp.Invalid(request) is { } invalid)
            {
                return invalid;
            }

            return store.Programs.TryRemove(request.FileName, out _)
                ? Results.NoContent()
                : LicenseServerApp.Error(StatusCodes.Status404NotFound, "not_found", "Programme introuvable.");
        });
    }
}
