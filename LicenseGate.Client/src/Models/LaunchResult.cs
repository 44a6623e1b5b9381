namespace LicenseGate.Client.Models;

/// <summary>
/// The result of launching a protected program.
/// </summary>
/// <param name="Success">Whether the launch succeeded.</param>
/// <param name="Message">A human-readable description of the result.</param>
public sealed record LaunchResult(bool Success, string Message);
