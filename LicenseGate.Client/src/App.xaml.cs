/*
 * Starts the client by reading ServerUrl from appsettings.json next to the executable and checking
 * it with ApiUrlPolicy; a missing or refused URL shows an alert and exits with code 1 before any
 * service exists. Otherwise it builds one logger factory, one HttpClient and one TimeProvider,
 * then wires the downloads folder, the remote programs client, the access gate and the launcher
 * into a MainViewModel set as the window's DataContext. The fields keep the disposable services so
 * OnExit can release them.
 */
using System.Text.Json;
using System.Windows;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Client.Services.Platform;
using LicenseGate.Client.ViewModels;
using LicenseGate.Shared.Constants;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client;

/// <summary>
/// Démarrage du client : lit l'URL du serveur, crée les services et affiche la fenêtre principale.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// All four fields stay null when startup stops at the URL check, which is why OnExit disposes
    /// each one with ?.
    /// </summary>
    private ILoggerFactory? _loggerFactory;
    private HttpClient? _httpClient;
    private DownloadedProgramsFolder? _downloads;
    private IProgramsWatcher? _watcher;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The window exists before any alert, because the message boxes are owned by it.
        var window = new MainWindow();
        MainWindow = window;
        var userInteraction = new MessageBoxUserInteraction();

        string? serverUrl = ReadServerUrl();
        if (serverUrl is null || !ApiUrlPolicy.IsAllowed(serverUrl))
        {
            userInteraction.ShowAlert(AccessStateInfo.Title(AccessState.ConfigurationError),
                "ServerUrl manquant ou refusé dans appsettings.json : HTTPS obligatoire (ou http://localhost pour un serveur local).");
            Shutdown(1);
            // Without this return, startup would go on to build an HttpClient from a null or
            // refused URL.
            return;
        }

        _loggerFactory = LoggerFactory.Create(builder => builder.AddDebug());
        // This one client, with its BaseAddress, is shared by LicenseApiClient and
        // RemoteProgramsClient, so both resolve their routes against the same server.
        _httpClient = new HttpClient { BaseAddress = new Uri(serverUrl) };
        TimeProvider timeProvider = TimeProvider.System;

        _downloads = new DownloadedProgramsFolder(DownloadedProgramsFolder.DefaultRoot, timeProvider,
            _loggerFactory.CreateLogger<DownloadedProgramsFolder>());
        // Leftovers are cleaned once, before the verifier that writes into this folder is created.
        _downloads.CleanupLeftovers();

        var programsClient = new RemoteProgramsClient(_httpClient, _loggerFactory.CreateLogger<RemoteProgramsClient>());
        var accessGate = new AccessGate(
            new LicenseApiClient(_httpClient, timeProvider, _loggerFactory.CreateLogger<LicenseApiClient>()),
            new ServerClock(timeProvider),
            new RemoteProgramVerifier(programsClient, _downloads, _loggerFactory.CreateLogger<RemoteProgramVerifier>()),
            _loggerFactory.CreateLogger<AccessGate>());

        // The programs folder is the downloads root: each launch has its session folder there.
        _watcher = new NullProgramsWatcher();
        // The watcher watches the same root that the view model receives as its programs folder.
        _watcher.Start(_downloads.RootDirectory);

        window.DataContext = new MainViewModel(
            accessGate,
            new RemoteProgramCatalog(programsClient),
            new ProgramLauncher(serverUrl, _loggerFactory.CreateLogger<ProgramLauncher>()),
            userInteraction,
            new ExplorerFolderOpener(_loggerFactory.CreateLogger<ExplorerFolderOpener>()),
            _watcher,
            new WpfUiDispatcher(Dispatcher),
            _downloads.RootDirectory);
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The logger factory is disposed last because the other services were given loggers
        // created from it.
        _watcher?.Dispose();
        _downloads?.Dispose();
        _httpClient?.Dispose();
        _loggerFactory?.Dispose();
        base.OnExit(e);
    }

    /// <summary>URL du serveur lue dans appsettings.json, à côté du programme ; null si absente ou illisible.</summary>
    private static string? ReadServerUrl()
    {
        try
        {
            // The file is looked up in AppContext.BaseDirectory, not the current directory; a
            // missing file throws FileNotFoundException, an IOException, so it also gives null.
            using var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            // A ServerUrl that is not a JSON string, such as {"ServerUrl": 42}, gives null, like a
            // missing property.
            return settings.RootElement.TryGetProperty("ServerUrl", out JsonElement url)
                   && url.ValueKind == JsonValueKind.String
                ? url.GetString()
                : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }
}
