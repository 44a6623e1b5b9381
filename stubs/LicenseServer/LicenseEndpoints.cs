// Stand-in du serveur de licences : routes d'administration des licences, en mémoire.
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Enums;

namespace LicenseGate.Stubs.LicenseServer;

public static class LicenseEndpoints
{
    public static void Map(RouteGroupBuilder admin)
    {
        admin.MapPost(ApiRoutes.Create, (CreateLicenseRequest request, InMemoryStore store, TimeProvider time) =>
        {
            if (LicenseServerApp.Invalid(request) is { } invalid)
            {
                return invalid;
            }
            if (request.DurationHours is not null && request.ExpiresAtUtc is not null)
            {
                return LicenseServerApp.BadRequest("Indiquez une durée ou une date d'expiration, pas les deux.");
            }

            DateTimeOffset now = time.GetUtcNow();
            DateTimeOffset expires = request.ExpiresAtUtc
                ?? now.AddHours(request.DurationHours ?? LicenseConstants.DefaultDurationHours);
            if (expires <= now || expires > now.AddHours(LicenseConstants.MaxDurationHours))
            {
                return LicenseServerApp.BadRequest("La date d'expiration doit être dans le futur et à moins d'un an.");
            }

            var license = new StoredLicense
            {
                LicenseId = Guid.NewGuid(),
                CreatedAtUtc = now,
                ExpiresAtUtc = expires,
                DeviceLimit = request.DeviceLimit,
                CreatedBy = request.CreatedBy,
                Notes = request.Notes,
            };
            store.Licenses[license.LicenseId] = license;
            return Results.Ok(new CreateLicenseResponse
            {
                LicenseId = license.LicenseId,
                Key = LicenseKeyFormat.Generate(),
                CreatedAtUtc = now,
                ExpiresAtUtc = expires,
                Message = "Licence créée. Notez la clé : elle ne sera plus affichée.",
            });
        });

        admin.MapPost(ApiRoutes.Revoke, (RevokeLicenseRequest request, InMemoryStore store, TimeProvider time) =>
        {
            if (LicenseServerApp.Invalid(request) is { } invalid)
            {
                return invalid;
            }
            if (!store.Licenses.TryGetValue(request.LicenseId!.Value, out StoredLicense? license))
            {
                return NotFound();
            }

            bool alreadyRevoked;
            lock (license)
            {
                alreadyRevoked = license.RevokedAtUtc is not null;
                license.RevokedAtUtc ??= time.GetUtcNow();
            }
            return Results.Ok(new RevokeLicenseResponse
            {
                LicenseId = license.LicenseId,
                RevokedAtUtc = license.RevokedAtUtc.Value,
                AlreadyRevoked = alreadyRevoked,
                Message = alreadyRevoked ? "Licence déjà révoquée." : "Licence révoquée.",
            });
        });

        admin.MapGet(ApiRoutes.StatusTemplate, (Guid id, InMemoryStore store, TimeProvider time) =>
            store.Licenses.TryGetValue(id, out StoredLicense? license)
                ? Results.Ok(Status(license, time.GetUtcNow()))
                : NotFound());

        admin.MapGet(ApiRoutes.List, (InMemoryStore store, TimeProvider time) =>
        {
            DateTimeOffset now = time.GetUtcNow();
            return Results.Ok(store.Licenses.Values.OrderBy(l => l.CreatedAtUtc).Select(l => Status(l, now)).ToList());
        });
    }

    private static LicenseStatusResponse Status(StoredLicense license, DateTimeOffset now) => new()
    {
        LicenseId = license.LicenseId,
        Status = license.RevokedAtUtc is not null ? LicenseValidationStatus.Revoked
            : license.ExpiresAtUtc <= now ? LicenseValidationStatus.Expired
            : LicenseValidationStatus.Active,
        CreatedAtUtc = license.CreatedAtUtc,
        ExpiresAtUtc = license.ExpiresAtUtc,
        IsRevoked = license.RevokedAtUtc is not null,
        RevokedAtUtc = license.RevokedAtUtc,
        DeviceLimit = license.DeviceLimit,
        CreatedBy = license.CreatedBy,
        Notes = license.Notes,
        ServerTimeUtc = now,
    };

    private static IResult NotFound() =>
        LicenseServerApp.Error(StatusCodes.Status404NotFound, "not_found", "Licence introuvable.");
}
