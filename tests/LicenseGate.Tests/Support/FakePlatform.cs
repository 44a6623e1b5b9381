using LicenseGate.Client.Models;
using LicenseGate.Client.Services;

namespace LicenseGate.Tests.Support;

/// <summary>
/// Dialogues, explorateur, lanceur et thread d'interface du test : ils notent ce qu'on leur demande.
/// </summary>
public sealed class FakePlatform : IUserInteraction, IFolderOpener, IProgramLauncher, IUiDispatcher
{
    public bool Confirms { get; set; } = true;

    public List<string> Alerts { get; } = new();

    public List<string> OpenedFolders { get; } = new();

    /// <summary>Contenu du fichier reçu par le lanceur, lu avant de libérer l'autorisation.</summary>
    public List<byte[]> Launched { get; } = new();

    public bool ConfirmLaunch(LaunchConfirmation confirmation) => Confirms;

    public void ShowAlert(string title, string message) => Alerts.Add(title);

    public void Open(string folderPath) => OpenedFolders.Add(folderPath);

    public LaunchResult Launch(LaunchAuthorization authorization)
    {
        using (authorization)
        {
            Launched.Add(File.ReadAllBytes(authorization.Executable!.FullPath));
        }
        return new LaunchResult(true, "Lancé.");
    }

    public void Post(Action action) => action();
}
