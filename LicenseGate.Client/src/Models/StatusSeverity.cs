namespace LicenseGate.Client.Models;

/// <summary>
/// Colour of the status lamp.
/// </summary>
public enum StatusSeverity
{
    Neutral,
    Info,
    Success,
    Warning,
    Error,
}
