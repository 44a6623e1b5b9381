namespace LicenseGate.Client.Models;

/// <summary>
/// A license granted by the License Server.
/// </summary>
/// <param name="LicenseId">The license identifier.</param>
/// <param name="ExpiresAtUtc">When the license expires.</param>
/// <param name="ServerTimeUtc">The server's time when the grant was issued.</param>
public sealed record LicenseGrant(Guid LicenseId, DateTimeOffset ExpiresAtUtc, DateTimeOffset ServerTimeUtc);
