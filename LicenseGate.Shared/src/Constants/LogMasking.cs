namespace LicenseGate.Shared.Constants;

/// <summary>
/// Masquage des identifiants de licence avant toute journalisation.
/// </summary>
public static class LogMasking
{
    /// <summary>Les 8 premiers caractères hexadécimaux suivis d'une ellipse.</summary>
    public static string MaskLicenseId(Guid licenseId) => licenseId.ToString("N")[..8] + "…";
}
