namespace LicenseGate.Client.Services;

/// <summary>
/// Horloge estimée du serveur, pour juger les expirations.
/// </summary>
public interface IServerClock
{
    /// <summary>Vrai après la première synchronisation.</summary>
    bool IsSynchronized { get; }

    /// <summary>Heure courante estimée du serveur (heure locale avant synchronisation).</summary>
    DateTimeOffset UtcNow { get; }

    /// <summary>Recale l'horloge sur l'heure annoncée par le serveur.</summary>
    void Synchronize(DateTimeOffset serverTimeUtc, TimeSpan roundTrip);
}
