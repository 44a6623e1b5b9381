namespace LicenseGate.Client.Models;

/// <summary>
/// The outcome of a launch token request.
/// </summary>
public enum LaunchTokenOutcome
{
    Issued,
    NotSupportedByServer,
    Denied,
    ServerUnavailable,
}
