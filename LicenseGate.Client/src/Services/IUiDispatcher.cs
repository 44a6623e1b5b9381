namespace LicenseGate.Client.Services;

/// <summary>
/// Exécution d'une action sur le thread de l'interface.
/// </summary>
public interface IUiDispatcher
{
    void Post(Action action);
}
