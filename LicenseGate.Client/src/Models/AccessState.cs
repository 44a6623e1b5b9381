namespace LicenseGate.Client.Models;

/// <summary>
/// Access state shown by the status lamp; <see cref="AccessStateInfo"/> gives its title and severity.
/// </summary>
public enum AccessState
{
    WaitingForKey,
    Verifying,
    Authorized,
    InvalidKey,
    Expired,
    Revoked,
    ServerUnavailable,
    TooManyAttempts,
    InvalidServerResponse,
    ConfigurationError,
    NoProgramSelected,
    ProgramNotFound,
    ProgramOutsideFolder,
    ProgramNotAllowed,
    ProgramModified,
    FileAccessDenied,
    AccessExpired,
    LaunchFailed,
    DownloadFailed,
}
