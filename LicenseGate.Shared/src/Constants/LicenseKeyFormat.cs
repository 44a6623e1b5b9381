using System.Security.Cryptography;

namespace LicenseGate.Shared.Constants;

/// <summary>
/// Format de clé LG-XXXXXXXX-YYYYYYYYYYYYYYYYYYYYYYYYYY. L'identifiant (partie publique,
/// non secrète) sert à la recherche ; le suffixe est la partie secrète.
/// </summary>
public static class LicenseKeyFormat
{
    public const string Prefix = "LG";
    public const int LookupLength = 8;
    public const int SecretLength = 26;

    // Alphabet Crockford (base32) : pas de I, L, O ni U, pour éviter les confusions visuelles.
    public const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    public const int TotalLength = 2 + 1 + LookupLength + 1 + SecretLength;

    public static string Generate() => $"{Prefix}-{RandomChars(LookupLength)}-{RandomChars(SecretLength)}";

    /// <summary>Forme normalisée : sans espaces autour, en majuscules (comparaison insensible à la casse).</summary>
    public static string Normalize(string input) => input.Trim().ToUpperInvariant();

    public static bool TryParse(
        string input,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? normalizedKey,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? lookupId)
    {
        normalizedKey = null;
        lookupId = null;

        if (string.IsNullOrWhiteSpace(input))
            return false;

        string key = Normalize(input);

        if (key.Length != TotalLength)
            return false;

        string[] parts = key.Split('-');

        if (parts.Length != 3
            || parts[0] != Prefix
            || parts[1].Length != LookupLength
            || parts[2].Length != SecretLength
            || !IsInAlphabet(parts[1])
            || !IsInAlphabet(parts[2]))
            return false;

        normalizedKey = key;
        lookupId = parts[1];
        return true;
    }

    private static bool IsInAlphabet(string value) => value.All(c => Alphabet.Contains(c));

    private static string RandomChars(int length)
    {
        Span<char> buffer = stackalloc char[length];

        for (int i = 0; i < length; i++)
            buffer[i] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];

        return new string(buffer);
    }
}
