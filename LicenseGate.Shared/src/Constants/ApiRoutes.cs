namespace LicenseGate.Shared.Constants;

/// <summary>Chemins d'API partagés par le serveur et les clients.</summary>
public static class ApiRoutes
{
    public const string Health = "/api/health";

    // Validation et création de licences.
    public const string Validate = "/api/license/validate";
    public const string Create = "/api/license/create";
    public const string Revoke = "/api/license/revoke";
    public const string List = "/api/license/list";
    public const string StatusTemplate = "/api/license/{id:guid}/status";

    /// <summary>Chemin concret d'une licence, le Guid formaté en "D".</summary>
    public static string Status(Guid licenseId) => $"/api/license/{licenseId:D}/status";

    // Téléchargements licensés : routes d'administration et routes sous licence.
    public const string Programs = "/api/programs";
    public const string ProgramDelete = "/api/programs/delete";
    public const string LicensedPrograms = "/api/license/programs";
    public const string LicensedProgramDownload = "/api/license/programs/download";

    /// <summary> Empreinte SHA-256 du contenu. </summary>
    public const string Sha256Header = "X-Content-SHA256";
    /// <summary> Clé AES-GCM du payload, en base64. </summary>
    public const string ContentKeyHeader = "X-LicenseGate-Content-Key";
    /// <summary> Taille du clair déchiffré. </summary>
    public const string PlainSizeHeader = "X-LicenseGate-Plain-Size";

    /// <summary> Jeton de session et sa vérification. </summary>
    public const string LaunchToken = "/api/license/launch-token";
    public const string SessionCheck = "/api/license/session";
}
