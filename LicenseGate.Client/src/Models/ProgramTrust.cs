namespace LicenseGate.Client.Models;

/// <summary>
/// A program's trust classification.
/// </summary>
public enum ProgramTrust
{
    /// <summary>Listed by the server, which lists only the programs it distributes.</summary>
    Allowlisted,
}
