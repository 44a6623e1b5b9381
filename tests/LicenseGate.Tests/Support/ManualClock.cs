namespace LicenseGate.Tests.Support;

/// <summary>
/// Horloge de test : l'heure murale et le compteur monotone avancent séparément, pour simuler
/// une horloge système remise en arrière.
/// </summary>
public sealed class ManualClock : TimeProvider
{
    public DateTimeOffset Wall { get; set; } = FakeLicenseServer.Now;

    public TimeSpan Monotonic { get; set; }

    public override DateTimeOffset GetUtcNow() => Wall;

    public override long GetTimestamp() => Monotonic.Ticks;

    public override long TimestampFrequency => TimeSpan.TicksPerSecond;

    /// <summary>Le temps s'écoule : les deux horloges avancent ensemble.</summary>
    public void Advance(TimeSpan elapsed)
    {
        Wall += elapsed;
        Monotonic += elapsed;
    }
}
