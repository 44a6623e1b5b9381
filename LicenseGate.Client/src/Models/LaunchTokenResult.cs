namespace LicenseGate.Client.Models;

/// <summary>
/// The result of requesting a single-use launch token.
/// </summary>
/// <param name="Outcome">The request outcome.</param>
/// <param name="Token">The issued token, or <see langword="null"/> when none was issued.</param>
public sealed record LaunchTokenResult(LaunchTokenOutcome Outcome, string? Token = null)
{
    /// <summary>
    /// Gets the result used when the server does not support launch tokens.
    /// </summary>
    public static LaunchTokenResult NotSupported { get; } = new(LaunchTokenOutcome.NotSupportedByServer, null);
}
