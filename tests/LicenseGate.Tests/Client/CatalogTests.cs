using System.Net;
using System.Text.Json;
using LicenseGate.Client.Models;
using LicenseGate.Client.Services;
using LicenseGate.Shared.DTOs;
using LicenseGate.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;

namespace LicenseGate.Tests.Client;

/// <summary>C3 : RemoteProgramCatalog sur le vrai RemoteProgramsClient.</summary>
public class CatalogTests
{
    [Theory]
    [InlineData(HttpStatusCode.OK, 1)]
    [InlineData(HttpStatusCode.Forbidden, 0)]
    public async Task CatalogListsTheValidEntriesForTheKey(HttpStatusCode status, int expected)
    {
        var server = new FakeLicenseServer { ListStatus = status };
        server.Programs.Add(server.Listed);
        server.Programs.Add(new ProgramInfoResponse { FileName = "../evasion.exe", Sha256 = server.Sha256, SizeBytes = 1 });
        server.Programs.Add(new ProgramInfoResponse { FileName = "court.exe", Sha256 = "abc", SizeBytes = 1 });
        server.Programs.Add(new ProgramInfoResponse { FileName = "vide.exe", Sha256 = server.Sha256, SizeBytes = 0 });
        var downloads = new DownloadedProgramsFolder(Path.GetTempPath(), server.Clock,
            NullLogger<DownloadedProgramsFolder>.Instance);
        server.CreateGate(downloads, out RemoteProgramsClient client);

        IReadOnlyList<ProgramEntry> programs = await new RemoteProgramCatalog(client).ScanAsync("LG-CLE", CancellationToken.None);

        Assert.Equal(expected, programs.Count);
        Assert.All(programs, p => Assert.Equal(server.Sha256.ToLowerInvariant(), p.Sha256));
        Assert.Equal("LG-CLE", JsonDocument.Parse(Assert.Single(server.RequestBodies)).RootElement.GetProperty("key").GetString());
    }
}
