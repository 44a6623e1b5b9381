using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>
/// Dossier temporaire des téléchargements. Chaque lancement vit dans son propre
/// sous-dossier, supprimé dès la fermeture de la fenêtre ; les reliquats d'un
/// arrêt brutal sont purgés au démarrage.
///
/// Une suppression peut échouer tant qu'un processus conserve un handle sur
/// le fichier. Les dossiers encore occupés sont relancés en tâche de fond
/// jusqu'à vidage.
/// </summary>
public sealed class DownloadedProgramsFolder : IDisposable
{
    private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(5);
    private readonly ILogger<DownloadedProgramsFolder> _logger;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Matching ignores case, so one folder is never queued twice under different casing.
    /// </summary>
    private readonly HashSet<string> _pending = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();
    private ITimer? _timer;

    public DownloadedProgramsFolder(string rootDirectory, TimeProvider timeProvider, ILogger<DownloadedProgramsFolder> logger)
    {
        // The root is normalised once so that the prefix test in TryDelete compares full paths.
        RootDirectory = Path.GetFullPath(rootDirectory);
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public static string DefaultRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LicenseGate", "run");

    public string RootDirectory { get; }

    /// <summary>Supprime tout ce qui subsiste d'une session arrêtée brutalement.</summary>
    public void CleanupLeftovers()
    {
        if (!Directory.Exists(RootDirectory))
        {
            return;
        }

        try
        {
            // Only subfolders are purged; files lying directly in the root are left in place.
            foreach (string directory in Directory.EnumerateDirectories(RootDirectory))
            {
                TryDelete(directory);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Reporté à la session suivante, jamais propagé.
            _logger.LogWarning("Nettoyage des anciens téléchargements impossible ({ExceptionType}).",
                exception.GetType().Name);
        }
    }

    /// <summary>Dossier isolé d'une session.</summary>
    public string CreateSessionDirectory()
    {
        // A GUID in "N" form (32 hex digits) keeps concurrent sessions in separate folders.
        string directory = Path.Combine(RootDirectory, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Supprime immédiatement si possible, sinon planifie de nouvelles tentatives.
    /// </summary>
    public void ScheduleDeletion(string sessionDirectory)
    {
        if (TryDelete(sessionDirectory))
        {
            return;
        }

        lock (_gate)
        {
            _pending.Add(sessionDirectory);
            // The timer is created at most once, under the lock. It first fires after 5 s and then
            // every 5 s until the set is empty.
            _timer ??= _timeProvider.CreateTimer(_ => RetryPending(), null, RetryInterval, RetryInterval);
        }
    }

    public int PendingCount
    {
        get { lock (_gate) return _pending.Count; }
    }

    public void RetryPending()
    {
        string[] candidates;
        // The set is copied under the lock so the slow disk deletes run outside it.
        lock (_gate)
        {
            candidates = _pending.ToArray();
        }

        foreach (string candidate in candidates)
        {
            if (TryDelete(candidate))
            {
                lock (_gate)
                {
                    _pending.Remove(candidate);
                }
            }
        }

        lock (_gate)
        {
            // The timer stops only when nothing is left. A later ScheduleDeletion creates a new
            // one.
            if (_pending.Count == 0)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    public void Dispose()
    {
        // This is one last attempt. Folders still locked stay on disk until CleanupLeftovers runs
        // at the next start.
        this.RetryPending();
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Refuse de supprimer tout chemin hors de la racine gérée.
    /// Garde-fou indépendant des appelants du service.
    /// </summary>
    private bool TryDelete(string directory)
    {
        string full = Path.GetFullPath(directory);
        // The appended separator stops a sibling such as "run2" from matching the root "run", and
        // the root itself can never be deleted.
        if (!full.StartsWith(RootDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            // Returning true keeps an out-of-root path out of the retry set.
            return true; // hors périmètre : rien à faire ici
        }

        try
        {
            if (Directory.Exists(full))
            {
                Directory.Delete(full, recursive: true);
                _logger.LogInformation("Programme téléchargé supprimé du disque.");
            }

            // A folder that is already gone counts as deleted.
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false; // handle encore ouvert : nouvelle tentative planifiée
        }
    }
}
