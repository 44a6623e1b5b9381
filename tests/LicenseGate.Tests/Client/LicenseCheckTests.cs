using System.Net;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Enums;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Client;

/// <summary>C2 : la clé vérifiée par LicenseApiClient et AccessGate, réponses du handler du test.</summary>
public class LicenseCheckTests
{
    private static Task<AccessDecision> VerifyAsync(FakeLicenseServer server)
    {
        var downloads = new DownloadedProgramsFolder(Path.GetTempPath(), server.Clock,
            NullLogger<DownloadedProgramsFolder>.Instance);
        return server.CreateGate(downloads).VerifyLicenseAsync("LG-CLE", CancellationToken.None);
    }

    [Fact]
    public async Task ValidAnswerIsAuthorizedWithItsGrant()
    {
        AccessDecision decision = await VerifyAsync(new FakeLicenseServer());

        Assert.True(decision.IsAuthorized);
        Assert.Equal(FakeLicenseServer.Now.AddDays(1), decision.Grant!.ExpiresAtUtc);
    }

    [Theory]
    [InlineData(200, """{"valid":false,"status":"Expired","serverTimeUtc":"2026-12-14T12:00:00Z"}""", AccessState.Expired)]
    [InlineData(200, """{"valid":false,"status":"Revoked","serverTimeUtc":"2026-12-14T12:00:00Z"}""", AccessState.Revoked)]
    [InlineData(200, """{"valid":false,"status":"Invalid","serverTimeUtc":"2026-12-14T12:00:00Z"}""", AccessState.InvalidKey)]
    [InlineData(200, """{"valid":true,"status":"Expired","licenseId":"0b6f7c8e-3c1a-4f57-9a43-7d1f2a9c5e10","expiresAtUtc":"2026-12-15T12:00:00Z","serverTimeUtc":"2026-12-14T12:00:00Z"}""", AccessState.InvalidServerResponse)]
    [InlineData(200, """{"valid":true,"status":"Active","expiresAtUtc":"2026-12-15T12:00:00Z","serverTimeUtc":"2026-12-14T12:00:00Z"}""", AccessState.InvalidServerResponse)]
    [InlineData(429, "", AccessState.TooManyAttempts)]
    [InlineData(503, "", AccessState.ServerUnavailable)]
    public async Task RefusalOrBrokenAnswerIsDenied(int status, string json, AccessState expected)
    {
        var server = new FakeLicenseServer
        {
            Validate = () => new HttpResponseMessage((HttpStatusCode)status)
            {
                Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json"),
            },
        };

        AccessDecision decision = await VerifyAsync(server);

        Assert.Equal(expected, decision.State);
        Assert.False(decision.IsAuthorized);
    }

    [Fact]
    public async Task ExpiryReachedAtServerTimeGivesAccessExpired()
    {
        var server = new FakeLicenseServer();
        // The request takes two seconds, so the server's time is estimated one second after it
        // answered: exactly the expiry.
        server.Validate = () =>
        {
            server.Clock.Advance(TimeSpan.FromSeconds(2));
            return FakeLicenseServer.Json(new ValidateLicenseResponse
            {
                Valid = true,
                Status = LicenseValidationStatus.Active,
                LicenseId = Guid.NewGuid(),
                ExpiresAtUtc = FakeLicenseServer.Now.AddSeconds(1),
                ServerTimeUtc = FakeLicenseServer.Now,
            });
        };

        Assert.Equal(AccessState.AccessExpired, (await VerifyAsync(server)).State);
    }
}
