namespace LicenseGate.Client.Models;

/// <summary>
/// The result of an online license check.
/// </summary>
/// <param name="Outcome">The check outcome.</param>
/// <param name="Grant">The granted license, or <see langword="null"/> when the check failed.</param>
/// <param name="RoundTrip">The time the request took.</param>
/// <param name="ServerMessage">An optional message returned by the server.</param>
public sealed record LicenseCheckResult(LicenseCheckOutcome Outcome, LicenseGrant? Grant, TimeSpan RoundTrip,
    string? ServerMessage = null)
{
    /// <summary>
    /// Gets a value indicating whether the license was authorized and a grant is present.
    /// </summary>
    public bool IsValid => Outcome == LicenseCheckOutcome.Valid && Grant is not null;

    /// <summary>
    /// Creates a failed result without a grant.
    /// </summary>
    /// <param name="outcome">The failure outcome.</param>
    /// <param name="message">An optional message describing the failure.</param>
    /// <returns>The failed result.</returns>
    public static LicenseCheckResult Failure(LicenseCheckOutcome outcome, string? message = null)
        => new(outcome, null, TimeSpan.Zero, message);
}
