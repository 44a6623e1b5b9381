/*
 * Queues actions on a WPF Dispatcher with BeginInvoke without waiting for them to run. After
 * dispatcher shutdown has started, posted actions are dropped silently.
 */
using System.Windows.Threading;

namespace LicenseGate.Client.Services.Platform;

/// <summary>Brings callbacks from background threads back to WPF's dispatcher.</summary>
public sealed class WpfUiDispatcher : IUiDispatcher
{
    private readonly Dispatcher _dispatcher;

    public WpfUiDispatcher(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    /// <inheritdoc />
    public void Post(Action action)
    {
        if (_dispatcher.HasShutdownStarted)
        {
            return;
        }

        _dispatcher.BeginInvoke(action);
    }
}
