using System.ComponentModel;
using System.Diagnostics;
using LicenseGate.Client.Models;
using LicenseGate.Shared.Constants;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>
/// Démarre l'exécutable vérifié avec son jeton et l'URL du serveur ; le dossier de session
/// est supprimé à la fin du processus.
/// </summary>
public sealed class ProgramLauncher : IProgramLauncher
{
    private readonly string _serverUrl;
    private readonly ILogger<ProgramLauncher> _logger;

    public ProgramLauncher(string serverUrl, ILogger<ProgramLauncher> logger)
    {
        _serverUrl = serverUrl;
        _logger = logger;
    }

    /// <inheritdoc />
    public LaunchResult Launch(LaunchAuthorization authorization)
    {
        if (!authorization.IsGranted)
        {
            authorization.Dispose();
            return new LaunchResult(false, authorization.Decision.Message);
        }

        VerifiedExecutable executable = authorization.Executable!;
        // Without the shell the file itself is started, never whatever the shell associates with it.
        var startInfo = new ProcessStartInfo
        {
            FileName = executable.FullPath,
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(executable.FullPath),
        };
        if (executable.LaunchToken is { } token)
        {
            startInfo.ArgumentList.Add(LaunchTokens.TokenArgument + token);
        }
        startInfo.ArgumentList.Add(LaunchTokens.ServerArgument + _serverUrl);

        var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        // Disposing the authorization closes the file lock and deletes the session folder.
        process.Exited += (_, _) =>
        {
            authorization.Dispose();
            process.Dispose();
        };

        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            _logger.LogWarning("Lancement de {FileName} impossible ({ExceptionType}).",
                executable.FileName, exception.GetType().Name);
            process.Dispose();
            authorization.Dispose();
            return new LaunchResult(false, $"Impossible de lancer « {executable.FileName} ».");
        }

        _logger.LogInformation("Programme {FileName} lancé.", executable.FileName);
        return new LaunchResult(true, $"« {executable.FileName} » a été lancé.");
    }
}
