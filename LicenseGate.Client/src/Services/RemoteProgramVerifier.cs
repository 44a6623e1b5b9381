/*
 * Obtains a program by downloading it with a license key into a new session folder. When the
 * server sends a content key, the file is decrypted. Its SHA-256 must match both the catalogue
 * hash and the hash returned with the download. Each failure returns an ExecutableVerification
 * with a French message, no executable, and the session folder handed to ScheduleDeletion. On
 * success, the file stays open for reading inside a VerifiedExecutable whose disposal closes it
 * and then schedules the folder's deletion, so the caller owns both. The overload without a key
 * always reports DownloadFailed.
 */
using System.IO;
using LicenseGate.Client.Models;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.Hashing;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>Obtains the program by download instead of searching the disk.</summary>
public sealed class RemoteProgramVerifier : IProgramVerifier
{
    private readonly IRemoteProgramsClient _client;
    private readonly DownloadedProgramsFolder _downloads;
    private readonly ILogger<RemoteProgramVerifier> _logger;

    public RemoteProgramVerifier(IRemoteProgramsClient client, DownloadedProgramsFolder downloads,
        ILogger<RemoteProgramVerifier> logger)
    {
        _client = client;
        _downloads = downloads;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task<ExecutableVerification> VerifyAsync(ProgramEntry program, CancellationToken cancellationToken)
        => Task.FromResult(new ExecutableVerification(
            ExecutableCheckStatus.DownloadFailed,
            "Une clé valide est nécessaire pour obtenir le programme.",
            null));

    /// <inheritdoc />
    public async Task<ExecutableVerification> VerifyAsync(ProgramEntry program, string licenseKey,
        CancellationToken cancellationToken)
    {
        // Bad names, and catalogue hashes that are not exactly 64 characters (the hex length of
        // SHA-256), are refused before anything touches the disk, reusing the OutsideFolder
        // status.
        if (!ProgramFileNames.IsValid(program.FileName) || program.Sha256 is not { Length: 64 } declaredHash)
        {
            return new ExecutableVerification(ExecutableCheckStatus.OutsideFolder,
                "Nom ou empreinte de programme invalide. Lancement refusé.", null);
        }

        string session;
        try
        {
            // If the session folder cannot be created, there is nothing to clean up, so this
            // returns before the try/finally that schedules deletion.
            session = _downloads.CreateSessionDirectory();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new ExecutableVerification(ExecutableCheckStatus.AccessDenied,
                "Impossible de créer le dossier de téléchargement.", null);
        }

        var finalPath = Path.Combine(session, program.FileName);
        // The download goes to a ".part" file, so the final name only receives complete content,
        // decrypted when a key is given.
        var partPath = finalPath + ".part";
        FileStream? validatingStream = null;

        try
        {
            RemoteDownloadResult download;
            // CreateNew throws IOException if the part file already exists; that is reported below
            // as AccessDenied. Disposing the stream before reading the file back flushes the data
            // and releases the handle.
            await using (var part = new FileStream(partPath, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, 81920, true))
            {
                download = await _client
                    .DownloadAsync(licenseKey, program.FileName, part, cancellationToken)
                    .ConfigureAwait(false);
            }

            // On any outcome other than Ok, the partial file is left in place; the finally block
            // schedules the whole session folder for deletion.
            if (download.Outcome != RemoteOutcome.Ok)
            {
                _logger.LogWarning("Téléchargement refusé ou échoué : {Outcome}.", download.Outcome);
                var message = download.Outcome switch
                {
                    RemoteOutcome.LicenseRefused => "Le serveur a refusé la clé. Lancement refusé.",
                    RemoteOutcome.NotFound => $"« {program.FileName} » n'est plus disponible sur le serveur.",
                    RemoteOutcome.RateLimited => "Trop de requêtes. Patientez une minute puis réessayez.",
                    RemoteOutcome.ServerUnavailable => "Téléchargement interrompu : serveur injoignable. Réessayez.",
                    _ => "Réponse du serveur invalide. Lancement refusé.",
                };
                return new ExecutableVerification(ExecutableCheckStatus.DownloadFailed, message, null);
            }

            if (download.ContentKey is { } contentKey)
            {
                // The whole ciphertext is read into memory. After decryption, the plaintext is
                // written under the final name and its buffer is zeroed.
                var ciphertext = await File.ReadAllBytesAsync(partPath, cancellationToken).ConfigureAwait(false);
                if (!ProgramCipher.TryDecrypt(ciphertext, contentKey, out var decrypted))
                {
                    _logger.LogWarning("ALERTE : déchiffrement de « {FileName} » impossible (clé ou contenu altéré).",
                        program.FileName);
                    // The session folder, including the part file, is handed to ScheduleDeletion
                    // in the finally block.
                    return new ExecutableVerification(ExecutableCheckStatus.Modified,
                        $"Alerte : le programme « {program.FileName} » n'a pas pu être déchiffré. " +
                        "Il a été supprimé ; rien n'a été lancé.", null);
                }

                await File.WriteAllBytesAsync(finalPath, decrypted, cancellationToken).ConfigureAwait(false);
                Array.Clear(decrypted);
                TryDeletePart(partPath);
            }
            else
            {
                // Without a content key, the downloaded bytes are used as-is and only renamed
                // within the session folder.
                File.Move(partPath, finalPath);
            }

            // FileShare.Read lets other processes read the file but not write it. This holds from
            // hashing until the VerifiedExecutable is disposed, so the launched bytes are the
            // hashed bytes.
            validatingStream = new FileStream(finalPath, FileMode.Open, FileAccess.Read, FileShare.Read,
                81920, true);
            var actual = await FileSha256.ComputeHexAsync(validatingStream, cancellationToken).ConfigureAwait(false);

            // Both the catalogue's hash and the one declared with the download must match the bytes on disk.
            if (!FileSha256.HexEquals(declaredHash, actual) || !FileSha256.HexEquals(download.DeclaredSha256, actual))
            {
                // Only the catalogue hash is logged as the expected value, even when the mismatch
                // is with the download's declared hash.
                _logger.LogWarning("ALERTE : empreinte du programme téléchargé incorrecte (attendu {Expected}, obtenu {Actual}).",
                    declaredHash, actual);
                return new ExecutableVerification(ExecutableCheckStatus.Modified,
                    $"Alerte : le fichier reçu pour « {program.FileName} » ne correspond pas à l'empreinte annoncée. " +
                    "Il a été supprimé ; rien n'a été lancé.", null);
            }

            _logger.LogInformation("Programme {FileName} téléchargé et vérifié (SHA-256 {Hash}).", program.FileName, actual);
            var verified = new VerifiedExecutable(finalPath, actual,
                new DeleteAfterUse(validatingStream, _downloads, session));
            // Clearing both locals hands the stream and the session to the VerifiedExecutable, so
            // the finally block neither closes the stream nor schedules deletion.
            validatingStream = null;
            session = string.Empty;
            return new ExecutableVerification(ExecutableCheckStatus.Valid, "Programme téléchargé et vérifié.", verified);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // IO and access errors from writing, moving, reading or hashing become AccessDenied.
            // Other exceptions, such as cancellation, propagate after the finally block runs.
            _logger.LogWarning("Téléchargement : écriture impossible ({ExceptionType}).", exception.GetType().Name);
            return new ExecutableVerification(ExecutableCheckStatus.AccessDenied,
                "Impossible d'enregistrer le programme téléchargé.", null);
        }
        finally
        {
            // This closes the stream that a hash mismatch left open and schedules deletion on
            // every path that did not transfer ownership.
            validatingStream?.Dispose();
            if (session.Length > 0)
            {
                _downloads.ScheduleDeletion(session);
            }
        }
    }

    /// <summary>
    /// Removes the encrypted part file once its decrypted copy has been written.
    /// </summary>
    private static void TryDeletePart(string partPath)
    {
        try
        {
            File.Delete(partPath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Best effort; the session folder is deleted later anyway.
        }
    }

    /// <summary>
    /// DeleteAfterUse closes the read handle before scheduling deletion, so the open file does not
    /// block removal of the session folder.
    /// </summary>
    private sealed class DeleteAfterUse : IDisposable
    {
        private readonly FileStream _fileLock;
        private readonly DownloadedProgramsFolder _downloads;
        private readonly string _session;
        private int _disposed;

        public DeleteAfterUse(FileStream fileLock, DownloadedProgramsFolder downloads, string session)
        {
            _fileLock = fileLock;
            _downloads = downloads;
            _session = session;
        }

        public void Dispose()
        {
            // Interlocked.Exchange lets only the first Dispose call, from any thread, close the
            // stream and schedule deletion.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                return;
            }

            _fileLock.Dispose();
            _downloads.ScheduleDeletion(_session);
        }
    }
}
