/*
 * Holds everything the main window binds to: the key, an access state with its message, the
 * program list and three commands. Title and Severity are derived from the state through
 * AccessStateInfo. VerifyAsync asks the access gate about the key, then fills or empties Programs
 * from the catalog. LaunchAsync obtains a launch authorization for the selected entry, asks the
 * user to confirm, then hands it to the launcher. The authorization is disposed here on every path
 * except that hand-off. The list is also refilled through the UI dispatcher whenever the watcher
 * signals a change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;

namespace LicenseGate.Client.ViewModels;

/// <summary>
/// Fenêtre principale : clé, voyant d'état, programmes autorisés et lancement. Aucun type WPF
/// ici ; les dialogues et le thread d'interface passent par leurs interfaces.
/// </summary>
public sealed class MainViewModel : INotifyPropertyChanged
{
    private readonly IAccessGate _accessGate;
    private readonly IProgramCatalog _catalog;
    private readonly IProgramLauncher _launcher;
    private readonly IUserInteraction _userInteraction;
    private readonly IFolderOpener _folderOpener;
    private readonly IUiDispatcher _dispatcher;
    private readonly string _programsFolder;

    private string _licenseKey = string.Empty;
    private AccessState _state = AccessState.WaitingForKey;
    private string _message = "Saisissez votre clé de licence.";
    private ProgramEntry? _selectedProgram;

    public MainViewModel(
        IAccessGate accessGate,
        IProgramCatalog catalog,
        IProgramLauncher launcher,
        IUserInteraction userInteraction,
        IFolderOpener folderOpener,
        IProgramsWatcher watcher,
        IUiDispatcher dispatcher,
        string programsFolder)
    {
        _accessGate = accessGate;
        _catalog = catalog;
        _launcher = launcher;
        _userInteraction = userInteraction;
        _folderOpener = folderOpener;
        _dispatcher = dispatcher;
        _programsFolder = programsFolder;

        // The watcher raises Changed off the UI thread; the new scan runs on it.
        watcher.Changed += (_, _) => _dispatcher.Post(async () => await RefreshProgramsAsync());

        VerifyCommand = new RelayCommand(VerifyAsync);
        LaunchCommand = new RelayCommand(LaunchAsync);
        // OpenFolder is synchronous, so it is wrapped in a completed Task to fit RelayCommand.
        OpenFolderCommand = new RelayCommand(() =>
        {
            OpenFolder();
            return Task.CompletedTask;
        });
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string LicenseKey
    {
        get => _licenseKey;
        set => SetField(ref _licenseKey, value);
    }

    /// <summary>
    /// State, Title, Severity and Message have no setters: only SetState changes them, and it
    /// raises a change for all four together.
    /// </summary>
    public AccessState State => _state;

    /// <summary>Titre du voyant.</summary>
    public string Title => AccessStateInfo.Title(_state);

    /// <summary>Couleur du voyant.</summary>
    public StatusSeverity Severity => AccessStateInfo.Severity(_state);

    public string Message => _message;

    public ObservableCollection<ProgramEntry> Programs { get; } = new();

    public ProgramEntry? SelectedProgram
    {
        get => _selectedProgram;
        set => SetField(ref _selectedProgram, value);
    }

    public ICommand VerifyCommand { get; }

    public ICommand LaunchCommand { get; }

    public ICommand OpenFolderCommand { get; }

    /// <summary>Vérifie la clé ; une clé acceptée affiche ses programmes.</summary>
    public async Task VerifyAsync()
    {
        SetState(AccessState.Verifying, "Vérification de la clé auprès du serveur…");
        AccessDecision decision = await _accessGate.VerifyLicenseAsync(LicenseKey, CancellationToken.None);
        SetState(decision.State, decision.Message);

        // A refused key empties the list, so programs listed under an earlier accepted key do not
        // remain.
        if (decision.IsAuthorized)
        {
            await RefreshProgramsAsync();
        }
        else
        {
            Programs.Clear();
        }
    }

    /// <summary>Revalide la clé, télécharge et vérifie le programme choisi, puis le lance.</summary>
    public async Task LaunchAsync()
    {
        // The pattern copies the selection into program, so a selection changed during the awaits
        // below does not affect this launch.
        if (SelectedProgram is not { } program)
        {
            SetState(AccessState.NoProgramSelected, "Choisissez un programme dans la liste.");
            return;
        }

        SetState(AccessState.Verifying, $"Téléchargement et vérification de « {program.FileName} »…");
        LaunchAuthorization authorization =
            await _accessGate.AuthorizeLaunchAsync(LicenseKey, program, CancellationToken.None);

        if (!authorization.IsGranted)
        {
            // A refused authorization never reaches the launcher, so it is disposed here; only its
            // Decision is read afterwards.
            authorization.Dispose();
            AccessDecision decision = authorization.Decision;
            SetState(decision.State, decision.Message);
            // Among refusals, only a modified program also gets a modal alert; the others show
            // only on the lamp.
            if (decision.State == AccessState.ProgramModified)
            {
                _userInteraction.ShowAlert(AccessStateInfo.Title(decision.State), decision.Message);
            }
            // When AccessStateInfo.EndsSession is true for the state, the list is emptied, as
            // VerifyAsync does for a refused key.
            if (AccessStateInfo.EndsSession(decision.State))
            {
                Programs.Clear();
            }
            return;
        }

        VerifiedExecutable executable = authorization.Executable!;
        var confirmation = new LaunchConfirmation(executable.FileName, executable.FullPath, executable.Sha256,
            IsFlexibleMode: false, executable.ChangedSinceDetection);
        if (!_userInteraction.ConfirmLaunch(confirmation))
        {
            authorization.Dispose();
            // Cancelling returns the lamp to Authorized, since the key was just revalidated.
            SetState(AccessState.Authorized, "Lancement annulé.");
            return;
        }

        // The launcher owns the authorization from here on.
        LaunchResult result = _launcher.Launch(authorization);
        SetState(result.Success ? AccessState.Authorized : AccessState.LaunchFailed, result.Message);
    }

    /// <summary>Ouvre le dossier des programmes dans l'explorateur.</summary>
    public void OpenFolder() => _folderOpener.Open(_programsFolder);

    private async Task RefreshProgramsAsync()
    {
        IReadOnlyList<ProgramEntry> programs = await _catalog.ScanAsync(LicenseKey, CancellationToken.None);
        // The list is cleared only after the scan completes, and an empty result empties it. The
        // code after the await resumes on the UI thread, because no ConfigureAwait(false) is used
        // here.
        Programs.Clear();
        foreach (ProgramEntry program in programs)
        {
            Programs.Add(program);
        }
    }

    private void SetState(AccessState state, string message)
    {
        _state = state;
        _message = message;
        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Severity));
        OnPropertyChanged(nameof(Message));
    }

    /// <summary>
    /// PropertyChanged is raised on every assignment, even when the value is unchanged.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        field = value;
        OnPropertyChanged(propertyName);
    }

    private void OnPropertyChanged(string? propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
