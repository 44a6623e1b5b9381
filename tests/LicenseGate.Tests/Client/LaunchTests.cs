using System.Net;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Client;

/// <summary>
/// C4 : AccessGate.AuthorizeLaunchAsync sur le vrai RemoteProgramVerifier et le vrai
/// RemoteProgramsClient, le blob chiffré servi par le handler du test ; puis ProgramLauncher.
/// </summary>
public class LaunchTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly FakeLicenseServer _server = new();

    private async Task<LaunchAuthorization> AuthorizeAsync()
    {
        var downloads = new DownloadedProgramsFolder(_temp.Path, _server.Clock,
            NullLogger<DownloadedProgramsFolder>.Instance);
        var program = new ProgramEntry(FakeLicenseServer.FileName, _server.Plain.Length, FakeLicenseServer.Now,
            _server.Sha256.ToLowerInvariant(), ProgramTrust.Allowlisted);
        return await _server.CreateGate(downloads).AuthorizeLaunchAsync("LG-CLE", program, CancellationToken.None);
    }

    [Fact]
    public async Task GrantedLaunchHoldsThePlainProgramAndItsToken()
    {
        LaunchAuthorization authorization = await AuthorizeAsync();

        Assert.True(authorization.IsGranted);
        Assert.Equal(_server.Plain, File.ReadAllBytes(authorization.Executable!.FullPath));
        Assert.Equal("lgt_jeton-1", authorization.Executable.LaunchToken);

        authorization.Dispose();
        Assert.Empty(Directory.EnumerateDirectories(_temp.Path));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task TamperedBlobOrOtherHashGivesProgramModifiedAndNoFolder(bool tamperBlob)
    {
        if (tamperBlob)
        {
            _server.Tamper = blob =>
            {
                blob[^1] ^= 1;
                return blob;
            };
        }
        else
        {
            _server.DeclaredSha256 = new string('0', 64);
        }

        using LaunchAuthorization authorization = await AuthorizeAsync();

        Assert.Equal(AccessState.ProgramModified, authorization.Decision.State);
        Assert.Null(authorization.Executable);
        Assert.Empty(Directory.EnumerateDirectories(_temp.Path));
    }

    [Theory]
    [InlineData(HttpStatusCode.Forbidden, AccessState.InvalidKey)]
    [InlineData(HttpStatusCode.NotFound, AccessState.Authorized)]
    public async Task LaunchTokenAnswerDecides(HttpStatusCode status, AccessState expected)
    {
        _server.LaunchTokenStatus = status;

        using LaunchAuthorization authorization = await AuthorizeAsync();

        Assert.Equal(expected, authorization.Decision.State);
        Assert.Equal(expected == AccessState.Authorized, authorization.IsGranted);
        Assert.Null(authorization.Executable?.LaunchToken);
    }

    [Fact]
    public async Task LauncherPassesTokenAndServerThenDeletesTheSessionFolder()
    {
        LaunchAuthorization authorization = await AuthorizeAsync();
        string session = Path.GetDirectoryName(authorization.Executable!.FullPath)!;
        File.SetUnixFileMode(authorization.Executable.FullPath, UnixFileMode.UserRead | UnixFileMode.UserExecute);

        LaunchResult result = Launcher().Launch(authorization);

        Assert.True(result.Success, result.Message);
        for (int i = 0; i < 100 && Directory.Exists(session); i++)
        {
            await Task.Delay(100);
        }
        Assert.False(Directory.Exists(session));
        Assert.Equal("--licensegate-token=lgt_jeton-1 --licensegate-server=http://localhost:5080",
            File.ReadAllText(Path.Combine(_temp.Path, "arguments.txt")).Trim());
    }

    [Fact]
    public async Task LauncherFailsOnAMissingFileAndReleasesTheAuthorization()
    {
        LaunchAuthorization authorization = await AuthorizeAsync();
        File.Delete(authorization.Executable!.FullPath);

        LaunchResult result = Launcher().Launch(authorization);

        Assert.False(result.Success);
        Assert.Empty(Directory.EnumerateDirectories(_temp.Path));
    }

    private static ProgramLauncher Launcher() =>
        new("http://localhost:5080", NullLogger<ProgramLauncher>.Instance);

    public void Dispose() => _temp.Dispose();
}
