namespace LicenseGate.Client.Models;

/// <summary>
/// Pairs an access decision with the executable it applies to; disposing releases the executable.
/// </summary>
public sealed class LaunchAuthorization : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LaunchAuthorization"/> class.
    /// </summary>
    /// <param name="decision">The access decision.</param>
    /// <param name="executable">The verified executable, if any.</param>
    public LaunchAuthorization(AccessDecision decision, VerifiedExecutable? executable)
    {
        Decision = decision;
        // The executable is kept as given, not copied, and this object takes over disposing it.
        Executable = executable;
    }

    /// <summary>
    /// Gets the access decision.
    /// </summary>
    public AccessDecision Decision { get; }

    /// <summary>
    /// Gets the verified executable, if any.
    /// </summary>
    public VerifiedExecutable? Executable { get; }

    /// <summary>
    /// Gets a value indicating whether the launch is authorized and an executable is available.
    /// </summary>
    public bool IsGranted => Decision.IsAuthorized && Executable is not null;

    /// <inheritdoc/>
    public void Dispose()
    {
        // A null executable leaves nothing to release. Executable is not cleared here, so
        // IsGranted still reads true after disposal.
        Executable?.Dispose();
    }
}
