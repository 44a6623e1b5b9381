using System.ComponentModel.DataAnnotations;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Enums;

namespace LicenseGate.Shared.DTOs;

// Validation et création de licences.

public sealed class ValidateLicenseRequest
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "La clé est obligatoire.")]
    [StringLength(64, ErrorMessage = "La clé est trop longue.")]
    public string Key { get; init; } = string.Empty;
}

public sealed class ValidateLicenseResponse
{
    /// <summary> Vrai uniquement si la licence permet d'utiliser le service pour l'instant. </summary>
    public bool? Valid { get; init; }
    /// <summary> Renseigné dès que le format de la clé est correct, même si elle est fausse ou révoquée. </summary>
    public Guid? LicenseId { get; init; }
    public DateTimeOffset? ExpiresAtUtc { get; init; }
    public DateTimeOffset? ServerTimeUtc { get; init; }
    public LicenseValidationStatus? Status { get; init; }
    /// <summary> Renseigné uniquement quand Valid est false. Formulation volontairement générique. </summary>
    public string? Message { get; init; }
}

public sealed class CreateLicenseRequest
{
    /// <summary> Durée en heures. Exactement une des deux : DurationHours ou ExpiresAtUtc. </summary>
    [Range(1, 24 * 366, ErrorMessage = "La durée doit être comprise entre 1 heure et 1 an.")]
    public int? DurationHours { get; init; }
    public DateTimeOffset? ExpiresAtUtc { get; init; }
    [Range(1, 1000)]
    public int? DeviceLimit { get; init; }
    [StringLength(LicenseConstants.MaxNotesLength)]
    public string? Notes { get; init; }
    [Required(AllowEmptyStrings = false, ErrorMessage = "Le créateur est obligatoire.")]
    [StringLength(LicenseConstants.MaxCreatedByLength)]
    public string CreatedBy { get; init; } = string.Empty;
}

public sealed class CreateLicenseResponse
{
    public required Guid LicenseId { get; init; }
    /// <summary> Clé en clair, renvoyée UNE SEULE fois à la création. </summary>
    public required string Key { get; init; }
    public required DateTimeOffset CreatedAtUtc { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public required string Message { get; init; }
}

public sealed class RevokeLicenseRequest
{
    [Required(ErrorMessage = "L'identifiant de licence est obligatoire.")]
    public Guid? LicenseId { get; init; }
}

public sealed class RevokeLicenseResponse
{
    public required Guid LicenseId { get; init; }
    public required DateTimeOffset RevokedAtUtc { get; init; }
    /// <summary> True si la licence était déjà révoquée : opération idempotente, pas une erreur. </summary>
    public required bool AlreadyRevoked { get; init; }
    public required string Message { get; init; }
}

public sealed class LicenseStatusResponse
{
    public required Guid LicenseId { get; init; }
    public required LicenseValidationStatus Status { get; init; }
    public required DateTimeOffset CreatedAtUtc { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public required bool IsRevoked { get; init; }
    public DateTimeOffset? RevokedAtUtc { get; init; }
    public int? DeviceLimit { get; init; }
    public required string CreatedBy { get; init; }
    public string? Notes { get; init; }
    /// <summary> Dernière vérification réussie ; null tant qu'il n'y en a pas. </summary>
    public DateTimeOffset? LastValidatedAtUtc { get; init; }
    public required DateTimeOffset ServerTimeUtc { get; init; }
}
