namespace LicenseGate.Client.Models;

/// <summary>
/// What the user is asked to confirm before a launch.
/// </summary>
/// <param name="FileName">The program's file name.</param>
/// <param name="FullPath">The full path of the verified file.</param>
/// <param name="Sha256">The verified SHA-256 digest.</param>
/// <param name="IsFlexibleMode">Whether the file is outside any allowlist control.</param>
/// <param name="ChangedSinceDetection">Whether the file changed since it was first listed.</param>
public sealed record LaunchConfirmation(string FileName, string FullPath, string Sha256, bool IsFlexibleMode,
    bool ChangedSinceDetection);
