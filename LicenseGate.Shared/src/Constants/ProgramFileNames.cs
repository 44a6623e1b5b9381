using System.Text.RegularExpressions;

namespace LicenseGate.Shared.Constants;

/// <summary>
/// Nom de fichier d'un programme publié. Le client de l'administration et plusieurs routes
/// serveur appliquent la même règle ; placée ici avec les autres partagés.
/// </summary>
public static partial class ProgramFileNames
{
    public const int MaxLength = 128;

    /// <summary>200 Mo : taille maximale d'un programme publié.</summary>
    public const long MaxSizeBytes = 200 * 1024 * 1024;

    public static bool IsValid(string? fileName)
    {
        if (fileName is null || fileName.Length is <= 4 or > MaxLength)
            return false;

        return !fileName.Contains("..", StringComparison.Ordinal) && SafeName().IsMatch(fileName);
    }

    [GeneratedRegex(
        @"^[\p{L}\p{N}][\p{L}\p{N} _.\-()\[\]+]*\.[eE][xX][eE]$",
        RegexOptions.CultureInvariant)]
    private static partial Regex SafeName();
}
