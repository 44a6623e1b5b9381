namespace LicenseGate.Client.Models;

/// <summary>
/// Display metadata for an access state: a short French title and the status lamp
/// severity.
/// </summary>
public static class AccessStateInfo
{
    /// <summary>Short French title for each state, for the status lamp.</summary>
    public static string Title(AccessState state) => state switch
    {
        AccessState.WaitingForKey => "En attente d'une clé",
        AccessState.Verifying => "Vérification en cours",
        AccessState.Authorized => "Accès autorisé",
        AccessState.InvalidKey => "Clé invalide",
        AccessState.Expired => "Clé expirée",
        AccessState.Revoked => "Clé révoquée",
        AccessState.ServerUnavailable => "Serveur indisponible",
        AccessState.TooManyAttempts => "Trop de tentatives",
        AccessState.InvalidServerResponse => "Réponse serveur invalide",
        AccessState.ConfigurationError => "Configuration invalide",
        AccessState.NoProgramSelected => "Aucun programme sélectionné",
        AccessState.ProgramNotFound => "Fichier programme introuvable",
        AccessState.ProgramOutsideFolder => "Emplacement refusé",
        AccessState.ProgramNotAllowed => "Programme non autorisé",
        AccessState.ProgramModified => "Programme modifié",
        AccessState.FileAccessDenied => "Accès au fichier refusé",
        AccessState.AccessExpired => "Accès expiré",
        AccessState.LaunchFailed => "Lancement impossible",
        AccessState.DownloadFailed => "Téléchargement impossible",
        _ => state.ToString(),
    };

    /// <summary>Lamp severity for each state.</summary>
    public static StatusSeverity Severity(AccessState state) => state switch
    {
        AccessState.WaitingForKey => StatusSeverity.Neutral,
        AccessState.Verifying => StatusSeverity.Info,
        AccessState.Authorized => StatusSeverity.Success,
        AccessState.ServerUnavailable => StatusSeverity.Warning,
        AccessState.TooManyAttempts => StatusSeverity.Warning,
        AccessState.NoProgramSelected => StatusSeverity.Warning,
        AccessState.AccessExpired => StatusSeverity.Warning,
        AccessState.DownloadFailed => StatusSeverity.Warning,
        _ => StatusSeverity.Error,
    };

    /// <summary>Whether entering this state ends a granted session.</summary>
    public static bool EndsSession(AccessState state)
        => state is AccessState.Revoked or AccessState.Expired or AccessState.InvalidKey
            or AccessState.AccessExpired;
}
