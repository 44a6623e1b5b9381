using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Client.ViewModels;
using LicenseGate.Shared.DTOs;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Client;

/// <summary>
/// Le view model sur la vraie chaîne du client (AccessGate, LicenseApiClient, RemoteProgramsClient,
/// RemoteProgramVerifier), le serveur et la plateforme tenus par le test.
/// </summary>
public class MainViewModelTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly FakeLicenseServer _server = new();
    private readonly FakePlatform _platform = new();
    private readonly MainViewModel _viewModel;

    public MainViewModelTests()
    {
        _server.Programs.Add(_server.Listed);
        var downloads = new DownloadedProgramsFolder(_temp.Path, _server.Clock,
            NullLogger<DownloadedProgramsFolder>.Instance);
        AccessGate gate = _server.CreateGate(downloads, out RemoteProgramsClient client);
        _viewModel = new MainViewModel(gate, new RemoteProgramCatalog(client), _platform, _platform, _platform,
            new NullProgramsWatcher(), _platform, _temp.Path) { LicenseKey = "LG-CLE" };
    }

    [Fact]
    public async Task VerifyListsTheProgramsAndARefusedKeyEmptiesThem()
    {
        await _viewModel.VerifyAsync();
        Assert.Equal(AccessState.Authorized, _viewModel.State);
        Assert.Equal(FakeLicenseServer.FileName, Assert.Single(_viewModel.Programs).FileName);

        _server.Validate = () => FakeLicenseServer.Json(new ValidateLicenseResponse
        {
            Valid = false,
            ServerTimeUtc = FakeLicenseServer.Now,
        });
        await _viewModel.VerifyAsync();

        Assert.Equal("Clé invalide", _viewModel.Title);
        Assert.Equal(StatusSeverity.Error, _viewModel.Severity);
        Assert.Empty(_viewModel.Programs);
    }

    [Fact]
    public async Task LaunchWithoutSelectionAsksForAProgram()
    {
        await _viewModel.LaunchAsync();

        Assert.Equal(AccessState.NoProgramSelected, _viewModel.State);
        Assert.Empty(_platform.Launched);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ConfirmedLaunchReachesTheLauncherWithTheDownloadedFile(bool confirms)
    {
        _platform.Confirms = confirms;
        await _viewModel.VerifyAsync();
        _viewModel.SelectedProgram = _viewModel.Programs[0];

        await _viewModel.LaunchAsync();

        Assert.Equal(AccessState.Authorized, _viewModel.State);
        Assert.Equal(confirms ? new[] { _server.Plain } : [], _platform.Launched);
        Assert.Empty(Directory.EnumerateDirectories(_temp.Path));
    }

    [Fact]
    public async Task TamperedDownloadRaisesAnAlert()
    {
        _server.DeclaredSha256 = new string('0', 64);
        await _viewModel.VerifyAsync();
        _viewModel.SelectedProgram = _viewModel.Programs[0];

        await _viewModel.LaunchAsync();

        Assert.Equal(AccessState.ProgramModified, _viewModel.State);
        Assert.Equal(["Programme modifié"], _platform.Alerts);
        Assert.Empty(_platform.Launched);
    }

    [Fact]
    public void OpenFolderOpensTheProgramsFolder()
    {
        _viewModel.OpenFolder();

        Assert.Equal([_temp.Path], _platform.OpenedFolders);
    }

    public void Dispose() => _temp.Dispose();
}
