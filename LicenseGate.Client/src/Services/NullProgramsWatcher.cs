/*
 * Watcher that does nothing: Changed subscriptions are discarded; Start and Dispose are empty.
 */
namespace LicenseGate.Client.Services;

public sealed class NullProgramsWatcher : IProgramsWatcher
{
    public event EventHandler? Changed
    {
        add { }
        remove { }
    }

    public void Start(string folderPath)
    {
    }

    public void Dispose()
    {
    }
}
