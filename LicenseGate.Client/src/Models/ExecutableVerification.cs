namespace LicenseGate.Client.Models;

/// <summary>
/// The result of verifying a protected executable, carrying the verified executable when it passed.
/// </summary>
/// <param name="Status">The verification status.</param>
/// <param name="Message">A human-readable description of the result.</param>
/// <param name="Executable">The verified executable, or <see langword="null"/> when verification failed.</param>
public sealed record ExecutableVerification(ExecutableCheckStatus Status, string Message,
    VerifiedExecutable? Executable = null)
{
    /// <summary>
    /// Gets a value indicating whether the executable passed verification and is available.
    /// </summary>
    public bool IsValid => Status == ExecutableCheckStatus.Valid && Executable is not null;
}
