using LicenseGate.Stubs.LicenseServer;
using Microsoft.AspNetCore.Builder;

namespace LicenseGate.Tests.Support;

/// <summary>Héberge le stand-in du serveur de licences dans le processus, sur un port libre de la loopback.</summary>
public sealed class StubServerFixture : IAsyncLifetime
{
    public const string AdminKey = "cle-admin-test";

    private WebApplication? _app;

    public Uri Url { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _app = LicenseServerApp.Build(["--urls", "http://127.0.0.1:0", "--AdminKey=" + AdminKey]);
        await _app.StartAsync();
        Url = new Uri(_app.Urls.First());
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}
