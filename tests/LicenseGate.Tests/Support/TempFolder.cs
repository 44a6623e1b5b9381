namespace LicenseGate.Tests.Support;

/// <summary>Dossier temporaire supprimé en fin de test.</summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("licensegate-tests-").FullName;

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
