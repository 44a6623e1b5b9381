/*
 * Opens a folder in Windows Explorer by starting explorer.exe from the Windows directory, with the
 * folder as its only argument. A folder that does not exist is ignored. A process that fails to
 * start is logged as a warning instead of throwing.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services.Platform;

/// <summary>Opens a folder in File Explorer.</summary>
public sealed class ExplorerFolderOpener : IFolderOpener
{
    private readonly ILogger<ExplorerFolderOpener> _logger;

    public ExplorerFolderOpener(ILogger<ExplorerFolderOpener> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public void Open(string folderPath)
    {
        // A missing folder returns silently, with no log entry and no error for the caller.
        if (!Directory.Exists(folderPath))
        {
            return;
        }

        // Explicit path, never the bare "explorer.exe": the PATH may not lead to Explorer.
        var explorerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
        var startInfo = new ProcessStartInfo { FileName = explorerPath, UseShellExecute = false };
        // ArgumentList passes the path as one argument, so spaces in it need no manual quoting.
        startInfo.ArgumentList.Add(folderPath);

        try
        {
            // The Process handle is disposed at once and nothing waits for Explorer.
            using var explorer = Process.Start(startInfo);
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception
                                          or InvalidOperationException)
        {
            _logger.LogWarning("Impossible d'ouvrir le dossier Programs ({ExceptionType}).", exception.GetType().Name);
        }
    }
}
