using System.Reflection;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Shared.Admin;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Enums;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Shared;

/// <summary>L1 et L2 : AdminApiClient contre le stand-in du serveur hébergé ; C2 contre le même.</summary>
public class AdminApiTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    private static readonly CancellationToken None = CancellationToken.None;

    private AdminApiClient Admin(string key = StubServerFixture.AdminKey) => new(server.Url, key);

    [Fact]
    public async Task LicenceIsCreatedListedAndRevokedTwice()
    {
        using AdminApiClient admin = Admin();

        CreateLicenseResponse created = await admin.CreateAsync(
            new CreateLicenseRequest { DurationHours = 24, CreatedBy = "tests" }, None);
        Assert.True(LicenseGate.Shared.Constants.LicenseKeyFormat.TryParse(created.Key, out _, out _));
        Assert.Equal(LicenseValidationStatus.Active, (await admin.StatusAsync(created.LicenseId, None)).Status);
        Assert.Contains(await admin.ListAsync(None), l => l.LicenseId == created.LicenseId);

        RevokeLicenseResponse first = await admin.RevokeAsync(created.LicenseId, None);
        RevokeLicenseResponse again = await admin.RevokeAsync(created.LicenseId, None);

        Assert.False(first.AlreadyRevoked);
        Assert.True(again.AlreadyRevoked);
        Assert.Equal(first.RevokedAtUtc, again.RevokedAtUtc);
        Assert.Equal(LicenseValidationStatus.Revoked, (await admin.StatusAsync(created.LicenseId, None)).Status);
    }

    [Fact]
    public async Task ProgramIsUploadedListedAndDeletedTwice()
    {
        using AdminApiClient admin = Admin();
        var plain = new FakeLicenseServer();

        await admin.UploadProgramAsync(FakeLicenseServer.FileName, new MemoryStream(plain.Plain), None);
        ProgramInfoResponse listed = Assert.Single(await admin.ListProgramsAsync(None));
        Assert.Equal(FakeLicenseServer.FileName, listed.FileName);
        Assert.Equal(plain.Sha256, listed.Sha256, ignoreCase: true);
        Assert.Equal(plain.Plain.Length, listed.SizeBytes);

        await admin.DeleteProgramAsync(FakeLicenseServer.FileName, None);
        await admin.DeleteProgramAsync(FakeLicenseServer.FileName, None);
        Assert.Empty(await admin.ListProgramsAsync(None));
    }

    [Fact]
    public async Task AdminErrorsCarryTheirMessage()
    {
        using AdminApiClient wrongKey = Admin("mauvaise-cle");
        using AdminApiClient admin = Admin();

        var refused = await Assert.ThrowsAsync<AdminApiException>(() => wrongKey.ListAsync(None));
        var zeroHours = await Assert.ThrowsAsync<AdminApiException>(() =>
            admin.CreateAsync(new CreateLicenseRequest { DurationHours = 0, CreatedBy = "tests" }, None));

        Assert.Equal("Clé d'administration refusée.", refused.Message);
        Assert.Equal("La durée doit être comprise entre 1 heure et 1 an.", zeroHours.Message);
        Assert.Throws<ArgumentException>(() => new AdminApiClient(new Uri("http://licences.example.com"), "cle"));
    }

    [Fact]
    public void ExampleWithAMissingFileExitsWithOne()
    {
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");

        object? exitCode = Assembly.Load("AdminExample").EntryPoint!.Invoke(null,
            [new[] { server.Url.ToString(), StubServerFixture.AdminKey, missing }]);

        Assert.Equal(1, exitCode);
    }

    [Fact]
    public async Task ClientLicenceCheckIsRefused()
    {
        using var http = new HttpClient { BaseAddress = server.Url };
        var downloads = new DownloadedProgramsFolder(Path.GetTempPath(), TimeProvider.System,
            NullLogger<DownloadedProgramsFolder>.Instance);
        AccessGate gate = FakeLicenseServer.CreateGate(http, TimeProvider.System, downloads, out _);

        AccessDecision decision = await gate.VerifyLicenseAsync("LG-ABCDEFGH-0123456789ABCDEFGHJKMNPQRS", None);

        Assert.Equal(AccessState.InvalidKey, decision.State);
    }
}
