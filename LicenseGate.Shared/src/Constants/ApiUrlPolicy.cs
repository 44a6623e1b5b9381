namespace LicenseGate.Shared.Constants;

/// <summary>
/// Règle unique d'acceptation d'une URL d'API : https, ou http uniquement vers une adresse
/// de loopback.
/// </summary>
public static class ApiUrlPolicy
{
    public static bool IsAllowed(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps
            || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback));
}
