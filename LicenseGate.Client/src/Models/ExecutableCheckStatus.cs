namespace LicenseGate.Client.Models;

/// <summary>
/// The status of an executable verification.
/// </summary>
public enum ExecutableCheckStatus
{
    Valid,
    NotFound,
    AccessDenied,
    OutsideFolder,
    WrongExtension,
    NotAllowlisted,
    Modified,
    DownloadFailed,
}
