namespace LicenseGate.Client.Models;

/// <summary>
/// Result of the startup validation. Access is granted only when <see cref="State"/>
/// is <see cref="AccessState.Authorized"/> and a grant is present.
/// </summary>
public sealed record AccessDecision(
    AccessState State,
    string Message,
    LicenseGrant? Grant)
{
    /// <summary>
    /// Both conditions are required; Denied always carries a null grant, so it is never authorized.
    /// </summary>
    public bool IsAuthorized => State == AccessState.Authorized && Grant is not null;

    public static AccessDecision Denied(AccessState state, string message)
        => new(state, message, null);
}
