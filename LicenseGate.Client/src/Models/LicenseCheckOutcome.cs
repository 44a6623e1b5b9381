namespace LicenseGate.Client.Models;

/// <summary>
/// The outcome of an online license check.
/// </summary>
public enum LicenseCheckOutcome
{
    Valid,
    Invalid,
    Expired,
    Revoked,
    ServerUnavailable,
    Timeout,
    RateLimited,
    InvalidResponse,
}
