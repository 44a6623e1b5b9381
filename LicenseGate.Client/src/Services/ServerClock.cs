/*
 * Estimates current UTC time from a server timestamp. Synchronize stores the adjusted server time,
 * a monotonic timestamp and the offset from the local wall clock. UtcNow returns the later of two
 * estimates (server time plus monotonic elapsed time, and wall clock plus offset), or the raw wall
 * clock before any synchronization. One lock guards every field.
 */
namespace LicenseGate.Client.Services;

/// <summary>
/// Wall clock estimate anchored on the server's time.
/// The monotonic timer keeps ticking through a backward system clock change,
/// so the estimate never falls behind the time elapsed since synchronization.
/// </summary>
public sealed class ServerClock : IServerClock
{
    private readonly TimeProvider _timeProvider;
    private readonly object _sync = new();

    private DateTimeOffset _serverTimeAtSync;
    private long _timestampAtSync;
    private TimeSpan _wallClockOffset;
    private bool _isSynchronized;

    public ServerClock(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
    }

    public bool IsSynchronized
    {
        get
        {
            lock (_sync)
            {
                return _isSynchronized;
            }
        }
    }

    public DateTimeOffset UtcNow
    {
        get
        {
            lock (_sync)
            {
                var wallClock = _timeProvider.GetUtcNow();
                if (!_isSynchronized)
                {
                    return wallClock;
                }

                var monotonicEstimate = _serverTimeAtSync + _timeProvider.GetElapsedTime(_timestampAtSync);
                var wallClockEstimate = wallClock + _wallClockOffset;
                // Taking the later value means a wall clock moved back cannot pull the estimate
                // behind real elapsed time.
                return monotonicEstimate > wallClockEstimate ? monotonicEstimate : wallClockEstimate;
            }
        }
    }

    public void Synchronize(DateTimeOffset serverTimeUtc, TimeSpan roundTrip)
    {
        // For example, a server time of 12:00:00 with a 400 ms round trip gives 12:00:00.200,
        // treating half the round trip as the reply's transit time.
        var estimated = serverTimeUtc.ToUniversalTime() + (roundTrip / 2);

        lock (_sync)
        {
            _serverTimeAtSync = estimated;
            _timestampAtSync = _timeProvider.GetTimestamp();
            _wallClockOffset = estimated - _timeProvider.GetUtcNow();
            _isSynchronized = true;
        }
    }
}
