using System.Text.Json.Serialization;

namespace LicenseGate.Shared.Enums;

/// <summary>
/// Statut de validation d'une clé de licence côté serveur.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<LicenseValidationStatus>))]
public enum LicenseValidationStatus
{
    /// <summary>
    /// La clé est inexistante, mal formée ou inconnue.
    /// </summary>
    Invalid = 0,

    /// <summary>
    /// La clé est valide et la licence est active.
    /// </summary>
    Active = 1,

    /// <summary>
    /// La clé est connue mais la licence a expiré.
    /// </summary>
    Expired = 2,

    /// <summary>La licence a été révoquée.</summary>
    Revoked = 3,
}
