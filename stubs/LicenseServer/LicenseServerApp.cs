// Stand-in du serveur de licences : toute vérification de licence est refusée, sans réglage qui
// l'accepte ; seules les routes d'administration font leur travail, en mémoire.
using System.ComponentModel.DataAnnotations;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Enums;

namespace LicenseGate.Stubs.LicenseServer;

public static class LicenseServerApp
{
    /// <summary>Construit l'application, liée là où <c>--urls</c> l'indique ; les tests l'hébergent ainsi.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(options =>
            options.Limits.MaxRequestBodySize = ProgramFileNames.MaxSizeBytes + ProgramCipher.Overhead);
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddSingleton<InMemoryStore>();

        var app = builder.Build();
        MapLicensed(app);

        // Administration: X-Admin-Key must equal the AdminKey setting; without one it is disabled.
        var admin = app.MapGroup(string.Empty).AddEndpointFilter(async (context, next) =>
        {
            string? adminKey = app.Configuration["AdminKey"];
            if (string.IsNullOrEmpty(adminKey))
            {
                return Error(StatusCodes.Status503ServiceUnavailable, "admin_disabled", "Administration désactivée.");
            }

            return context.HttpContext.Request.Headers[LicenseConstants.AdminKeyHeader] == adminKey
                ? await next(context)
                : Error(StatusCodes.Status401Unauthorized, "unauthorized", "Clé d'administration refusée.");
        });
        LicenseEndpoints.Map(admin);
        ProgramEndpoints.Map(admin);
        return app;
    }

    public static IResult Error(int status, string error, string message) =>
        Results.Json(new ErrorResponse { Error = error, Message = message }, statusCode: status);

    public static IResult BadRequest(string message) =>
        Error(StatusCodes.Status400BadRequest, "invalid_request", message);

    /// <summary>400 avec le premier message des DataAnnotations du DTO, ou null s'il est valide.</summary>
    public static IResult? Invalid(object request)
    {
        var results = new List<ValidationResult>();
        return Validator.TryValidateObject(request, new ValidationContext(request), results, validateAllProperties: true)
            ? null
            : BadRequest(results[0].ErrorMessage ?? "Requête invalide.");
    }

    /// <summary>Routes sous licence : le stand-in refuse toujours.</summary>
    private static void MapLicensed(WebApplication app)
    {
        app.MapPost(ApiRoutes.Validate, (ValidateLicenseRequest _, TimeProvider time) => Results.Ok(new ValidateLicenseResponse
        {
            Valid = false,
            Status = LicenseValidationStatus.Invalid,
            ServerTimeUtc = time.GetUtcNow(),
            Message = "Clé invalide, expirée ou révoquée.",
        }));

        IResult Refused() => Error(StatusCodes.Status403Forbidden, "license_refused", "Licence refusée.");
        app.MapPost(ApiRoutes.LaunchToken, (LaunchTokenRequest _) => Refused());
        app.MapPost(ApiRoutes.LicensedPrograms, (LicensedProgramsRequest _) => Refused());
        app.MapPost(ApiRoutes.LicensedProgramDownload, (ProgramDownloadRequest _) => Refused());
    }
}
