using System.Security.Cryptography;

namespace LicenseGate.Shared.Hashing;

/// <summary>
/// Calcul d'empreintes SHA-256 de fichiers et de chaînes.
/// Toute l'intégrité du programme repose sur cette brique : il y en a UNE seule implémentation.
/// </summary>
public static class FileSha256
{
    /// <summary>SHA-256 d'un flux, en majuscules hexadécimales (64 caractères).</summary>
    public static async Task<string> ComputeHexAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        byte[] hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
        return Convert.ToHexString(hash);
    }

    /// <summary>SHA-256 d'un fichier sur disque, partageable en lecture pendant l'analyse.</summary>
    public static async Task<string> ComputeHexAsync(string path, CancellationToken cancellationToken = default)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 80 * 1024, useAsync: true);
        return await ComputeHexAsync(stream, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Vrai si la chaîne est un SHA-256 hexadécimal bien formé.</summary>
    public static bool IsValidHex(string? value) =>
        value is { Length: 64 } && value.All(Uri.IsHexDigit);

    /// <summary>
    /// Comparaison à temps constant de deux empreintes.
    /// Les deux doivent être valides : sinon on retourne directement false.
    /// </summary>
    public static bool HexEquals(string expectedHex, string actualHex)
    {
        if (!IsValidHex(expectedHex) || !IsValidHex(actualHex))
            return false;

        byte[] expected = Convert.FromHexString(expectedHex);
        byte[] actual = Convert.FromHexString(actualHex);
        return CryptographicOperations.FixedTimeEquals(expected, actual);
    }
}
