/*
 * Adapts an async delegate to ICommand: CanExecute is always true, the change event keeps no
 * handlers, and Execute awaits the delegate from an async void method.
 */
using System.Windows.Input;

namespace LicenseGate.Client.ViewModels;

/// <summary>
/// Commande liée à un bouton, toujours exécutable.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Func<Task> _execute;

    public RelayCommand(Func<Task> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object? parameter) => true;

    public async void Execute(object? parameter) => await _execute();
}
