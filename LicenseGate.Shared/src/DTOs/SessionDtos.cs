/*
 * Request and response bodies for launch tokens: one request pairs a license key with a program's
 * SHA-256, the other pairs a returned token with a SHA-256. DataAnnotations on the requests reject
 * empty, overlong or malformed values.
 */
using System.ComponentModel.DataAnnotations;

namespace LicenseGate.Shared.DTOs;

// Jetons de session pour le lancement d'un programme.

public sealed class LaunchTokenRequest
{
    /// <summary>
    /// The 64-character limit is above LicenseKeyFormat.TotalLength (2+1+8+1+26 = 38), leaving room
    /// for surrounding spaces that Normalize trims.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "La clé est obligatoire.")]
    [StringLength(64, ErrorMessage = "La clé est trop longue.")]
    public string Key { get; init; } = string.Empty;

    /// <summary>
    /// Accepts exactly 64 hex digits in either case, the same strings FileSha256.IsValidHex
    /// accepts.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Le SHA-256 du programme est obligatoire.")]
    [RegularExpression("^[0-9a-fA-F]{64}$", ErrorMessage = "SHA-256 invalide.")]
    public string ProgramSha256 { get; init; } = string.Empty;
}

public sealed class LaunchTokenResponse
{
    public string? Token { get; init; }
    public DateTimeOffset? ExpiresAtUtc { get; init; }
    public DateTimeOffset? ServerTimeUtc { get; init; }
}

public sealed class SessionCheckRequest
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "Le jeton est obligatoire.")]
    [StringLength(128, ErrorMessage = "Le jeton est trop long.")]
    public string Token { get; init; } = string.Empty;

    [Required(AllowEmptyStrings = false, ErrorMessage = "Le SHA-256 du programme est obligatoire.")]
    [RegularExpression("^[0-9a-fA-F]{64}$", ErrorMessage = "SHA-256 invalide.")]
    public string ProgramSha256 { get; init; } = string.Empty;
}

public sealed class SessionCheckResponse
{
    public bool? Valid { get; init; }
    public Guid? LicenseId { get; init; }
    public DateTimeOffset? ExpiresAtUtc { get; init; }
    public DateTimeOffset? ServerTimeUtc { get; init; }
    public string? Message { get; init; }
}
