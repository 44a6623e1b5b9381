using System.Text.Json;
using LicenseGate.Shared.Allowlist;
using LicenseGate.Tests.Support;

namespace LicenseGate.Tests.Shared;

/// <summary>L3 : la liste blanche <c>programs.allowlist.json</c>.</summary>
public class ProgramAllowlistTests : IDisposable
{
    private readonly TempFolder _temp = new();

    private string FilePath => Path.Combine(_temp.Path, ProgramAllowlist.FileName);

    private static AllowlistEntry Entry(string fileName, char hash = 'A') =>
        new() { FileName = fileName, Sha256 = new string(hash, 64) };

    [Fact]
    public async Task UpsertReplacesWhateverTheCaseKeepsOrderAndSurvivesSaveAndLoad()
    {
        var allowlist = new ProgramAllowlist();
        allowlist.Upsert(Entry("zeta.exe"));
        allowlist.Upsert(Entry("Alpha.exe"));
        allowlist.Upsert(Entry("ALPHA.EXE", 'B'));

        await allowlist.SaveAsync(FilePath);
        ProgramAllowlist loaded = await ProgramAllowlist.LoadAsync(FilePath);

        Assert.Equal(["ALPHA.EXE", "zeta.exe"], loaded.Programs.Select(p => p.FileName));
        Assert.Equal(new string('B', 64), loaded.Find("alpha.exe")!.Sha256);
        Assert.True(loaded.Remove("Zeta.exe"));
        Assert.Null(loaded.Find("zeta.exe"));
    }

    [Fact]
    public async Task BadHashIsRefusedOnUpsertAndOnLoad()
    {
        Assert.Throws<ArgumentException>(() => new ProgramAllowlist().Upsert(Entry("outil.exe", 'G')));

        await File.WriteAllTextAsync(FilePath, """{"programs":[{"fileName":"outil.exe","sha256":"abc"}]}""");
        await Assert.ThrowsAsync<JsonException>(() => ProgramAllowlist.LoadAsync(FilePath));
    }

    [Fact]
    public async Task MissingFileLoadsEmpty()
    {
        Assert.Empty((await ProgramAllowlist.LoadAsync(FilePath)).Programs);
    }

    public void Dispose() => _temp.Dispose();
}
