using System.ComponentModel.DataAnnotations;
using LicenseGate.Shared.Constants;

namespace LicenseGate.Shared.DTOs;

// Téléchargement de programmes autorisés.

/// <summary> Métadonnées d'un programme publié. </summary>
public sealed class ProgramInfoResponse
{
    /// <summary> Nom seul (sans chemin) : referme le path traversal. </summary>
    public string? FileName { get; init; }
    /// <summary> SHA-256 en majuscules hexadécimales. </summary>
    public string? Sha256 { get; init; }
    /// <summary> Taille en octets du fichier publié. </summary>
    public long? SizeBytes { get; init; }
    /// <summary> Date de dépôt : valeur serveur, jamais déclarée par le client. </summary>
    public DateTimeOffset? UploadedAtUtc { get; init; }
}

/// <summary> Corps de POST license/programs : la clé prouve le droit. </summary>
public sealed class LicensedProgramsRequest
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "La clé est obligatoire.")]
    [StringLength(64, ErrorMessage = "La clé est trop longue.")]
    public string Key { get; init; } = string.Empty;
}

/// <summary> Corps de POST download : le nom passe en corps et non en query string. </summary>
public sealed class ProgramDownloadRequest
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "La clé est obligatoire.")]
    [StringLength(64, ErrorMessage = "La clé est trop longue.")]
    public string Key { get; init; } = string.Empty;

    [Required(AllowEmptyStrings = false, ErrorMessage = "Le nom du programme est obligatoire.")]
    [StringLength(ProgramFileNames.MaxLength)]
    public string FileName { get; init; } = string.Empty;
}

/// <summary> Corps de POST delete : la route suppose l'appel de l'administration. </summary>
public sealed class DeleteProgramRequest
{
    [Required(AllowEmptyStrings = false, ErrorMessage = "Le nom du programme est obligatoire.")]
    [StringLength(ProgramFileNames.MaxLength)]
    public string FileName { get; init; } = string.Empty;
}
