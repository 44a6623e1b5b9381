using System.Security.Cryptography;

namespace LicenseGate.Shared.Crypto;

/// <summary>
/// Conditionnement du payload licensé : le binaire publié n'est jamais servi en clair.
/// Le serveur le chiffre avec une clé fraîche ; le client la reçoit sous licence et déchiffre.
///
/// Format du blob : nonce(12) | ciphertext | tag(16), un seul AES-GCM par fichier, afin
/// d'obtenir un résultat tout-ou-rien avant d'exposer le moindre octet.
/// </summary>
public static class ProgramCipher
{
    public const int KeySize = 32;       // AES-256
    public const int NonceSize = 12;
    public const int TagSize = 16;

    /// <summary> Octets ajoutés au clair : nonce et tag. </summary>
    public const int Overhead = NonceSize + TagSize;

    /// <summary> Chiffre le clair en tableau unique ; la clé fraîche est rendue à l'appelant. </summary>
    public static byte[] Encrypt(ReadOnlySpan<byte> plaintext, out byte[] key)
    {
        key = RandomNumberGenerator.GetBytes(KeySize);
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);

        var blob = new byte[NonceSize + plaintext.Length + TagSize];
        nonce.CopyTo(blob.AsSpan(0, NonceSize));
        var ciphertext = blob.AsSpan(NonceSize, plaintext.Length);
        var tag = blob.AsSpan(NonceSize + plaintext.Length, TagSize);

        using var aesGcm = new AesGcm(key, TagSize);
        aesGcm.Encrypt(nonce, plaintext, ciphertext, tag);
        return blob;
    }

    /// <summary>
    /// Vrai si le blob s'authentifie ET déchiffre avec la clé.
    /// Mauvaise taille, mauvaise clé ou blob altéré donne false (CryptographicException avalée).
    /// Échec : le buffer est zéroé avant retour, aucun clair ne fuit.
    /// </summary>
    public static bool TryDecrypt(ReadOnlySpan<byte> blob, ReadOnlySpan<byte> key, out byte[] plaintext)
    {
        plaintext = Array.Empty<byte>();
        if (key.Length != KeySize || blob.Length < Overhead)
            return false;

        var nonce = blob[..NonceSize];
        var ciphertext = blob[NonceSize..^TagSize];
        var tag = blob[^TagSize..];
        var output = new byte[ciphertext.Length];

        try
        {
            using var aesGcm = new AesGcm(key, TagSize);
            aesGcm.Decrypt(nonce, ciphertext, tag, output);
        }
        catch (CryptographicException)
        {
            CryptographicOperations.ZeroMemory(output);
            return false;
        }

        plaintext = output;
        return true;
    }
}
