namespace LicenseGate.Shared.Constants;

/// <summary>
/// Contrat d'un jeton de lancement, passé en argument de ligne de commande.
///
/// Forme des arguments transmis au processus :
/// <code>--licensegate-token=lgt_... --licensegate-server=https://...</code>
/// </summary>
public static class LaunchTokens
{
    /// <summary>Préfixe des jetons opaques.</summary>
    public const string Prefix = "lgt_";

    /// <summary>Longueur maximale d'un jeton accepté.</summary>
    public const int MaxLength = 128;

    /// <summary>Argument de jeton.</summary>
    public const string TokenArgument = "--licensegate-token=";

    /// <summary>Argument d'URL de l'API.</summary>
    public const string ServerArgument = "--licensegate-server=";
}
