namespace LicenseGate.Client.Services;

/// <summary>
/// Surveillance du dossier des programmes.
/// </summary>
public interface IProgramsWatcher : IDisposable
{
    /// <summary>Levé quand le contenu du dossier change.</summary>
    event EventHandler? Changed;

    /// <summary>Commence à surveiller le dossier.</summary>
    void Start(string folderPath);
}
