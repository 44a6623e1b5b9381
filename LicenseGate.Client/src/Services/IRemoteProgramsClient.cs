namespace LicenseGate.Client.Services;

/// <summary>
/// Issue d'un appel aux routes de programmes licenciés.
/// </summary>
public enum RemoteOutcome
{
    Ok,
    LicenseRefused,
    NotFound,
    RateLimited,
    ServerUnavailable,
    InvalidResponse,
}

/// <summary>
/// Programme proposé par le serveur ; le SHA-256 est en minuscules.
/// </summary>
public sealed record RemoteProgram(
    string FileName,
    string Sha256,
    long SizeBytes,
    DateTimeOffset UploadedAtUtc);

/// <summary>
/// Client des routes de programmes licenciés.
/// </summary>
public interface IRemoteProgramsClient
{
    /// <summary>Programmes que la licence permet de télécharger.</summary>
    Task<RemoteListResult> ListAsync(string licenseKey, CancellationToken cancellationToken);

    /// <summary>Télécharge le programme dans le flux de destination.</summary>
    Task<RemoteDownloadResult> DownloadAsync(
        string licenseKey,
        string fileName,
        Stream destination,
        CancellationToken cancellationToken);
}
