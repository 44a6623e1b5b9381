using LicenseGate.Client.Services;
using LicenseGate.Shared.Allowlist;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Client;

/// <summary>Dossier des téléchargements, horloge du serveur et liste blanche du client.</summary>
public class ClientServicesTests
{
    [Fact]
    public void CleanupPurgesLeftoversAndLeavesPathsOutsideTheRoot()
    {
        using var temp = new TempFolder();
        var downloads = new DownloadedProgramsFolder(Path.Combine(temp.Path, "run"), TimeProvider.System,
            NullLogger<DownloadedProgramsFolder>.Instance);
        string session = downloads.CreateSessionDirectory();
        File.WriteAllText(Path.Combine(session, FakeLicenseServer.FileName), "reste");
        string sibling = Directory.CreateDirectory(Path.Combine(temp.Path, "run2")).FullName;

        downloads.CleanupLeftovers();
        downloads.ScheduleDeletion(sibling);

        Assert.False(Directory.Exists(session));
        Assert.True(Directory.Exists(sibling));
        Assert.Equal(0, downloads.PendingCount);
    }

    [Fact]
    public void WallClockSetBackKeepsTheMonotonicEstimate()
    {
        var clock = new ManualClock();
        var serverClock = new ServerClock(clock);
        serverClock.Synchronize(FakeLicenseServer.Now, TimeSpan.Zero);

        clock.Advance(TimeSpan.FromMinutes(10));
        clock.Wall -= TimeSpan.FromHours(1);

        Assert.Equal(FakeLicenseServer.Now.AddMinutes(10), serverClock.UtcNow);
    }

    [Fact]
    public async Task AllowlistStoreReadsTheFileInItsFolder()
    {
        using var temp = new TempFolder();
        var allowlist = new ProgramAllowlist();
        allowlist.Upsert(new AllowlistEntry { FileName = FakeLicenseServer.FileName, Sha256 = new string('A', 64) });
        await allowlist.SaveAsync(Path.Combine(temp.Path, ProgramAllowlist.FileName));

        ProgramAllowlist loaded = await new AllowlistStore(temp.Path).LoadAsync(CancellationToken.None);

        Assert.Equal(FakeLicenseServer.FileName, Assert.Single(loaded.Programs).FileName);
    }
}
