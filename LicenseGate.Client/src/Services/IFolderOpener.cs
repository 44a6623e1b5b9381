namespace LicenseGate.Client.Services;

/// <summary>
/// Ouverture d'un dossier dans l'explorateur.
/// </summary>
public interface IFolderOpener
{
    void Open(string folderPath);
}
