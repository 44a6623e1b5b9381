namespace LicenseGate.Shared.Constants;

/// <summary>
/// Constantes partagées.
/// </summary>
public static class LicenseConstants
{
    /// <summary>Durée par défaut d'une licence (en heures).</summary>
    public const int DefaultDurationHours = 24;

    /// <summary>
    /// Borne haute d'une durée, en heures (366 jours).
    /// </summary>
    public const int MaxDurationHours = 24 * 366;

    /// <summary>Nom de l'en-tête d'administration (clé d'administration).</summary>
    public const string AdminKeyHeader = "X-Admin-Key";

    /// <summary>Longueur maximale acceptée pour une clé saisie.</summary>
    public const int MaxKeyInputLength = 64;

    /// <summary>Longueur maximale du champ "créé par" (administration).</summary>
    public const int MaxCreatedByLength = 100;

    /// <summary>Longueur maximale des notes (administration).</summary>
    public const int MaxNotesLength = 500;

    /// <summary>Borne haute du nombre de postes par licence.</summary>
    public const int MaxDeviceLimit = 1000;
}
