using System.IO;

namespace LicenseGate.Client.Models;

/// <summary>
/// A program whose hash matched. Disposing releases the file lock.
/// </summary>
public sealed class VerifiedExecutable : IDisposable
{
    /// <summary>
    /// Owned by this instance; for downloaded programs disposing it also schedules the download
    /// folder for deletion.
    /// </summary>
    private readonly IDisposable _fileLock;

    public string? LaunchToken { get; set; }

    public VerifiedExecutable(string fullPath, string sha256, IDisposable fileLock,
        bool changedSinceDetection = false)
    {
        FullPath = fullPath;
        Sha256 = sha256;
        ChangedSinceDetection = changedSinceDetection;
        _fileLock = fileLock;
    }

    /// <summary>Path of the verified file.</summary>
    public string FullPath { get; }

    public string FileName => Path.GetFileName(FullPath);

    public string Sha256 { get; }

    /// <summary>True when the file's content changed since it was first listed.</summary>
    public bool ChangedSinceDetection { get; }

    /// <summary>
    /// Repeated calls are safe only as far as the wrapped lock's Dispose allows.
    /// </summary>
    public void Dispose() => _fileLock.Dispose();
}
