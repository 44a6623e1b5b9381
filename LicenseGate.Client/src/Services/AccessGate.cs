/*
 * Decides whether a license key grants access and whether a chosen program may be launched.
 * VerifyLicenseAsync asks the API client to validate the key, feeds the server time and round trip
 * to the server clock, then checks expiry against that clock. AuthorizeLaunchAsync runs that
 * check, then the program verifier, then requests a launch token bound to the verified
 * executable's SHA-256, stopping at the first refusal. The two private mapping methods turn each
 * step's failure into an AccessState and a French user message.
 */
using LicenseGate.Client.Models;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>
/// Combine la validation de licence auprès du serveur et la vérification des
/// exécutables. La décision est rendue ici ; les vues ne présentent que son résultat.
/// </summary>
public sealed class AccessGate : IAccessGate
{
    private readonly ILicenseApiClient apiClient;
    private readonly IServerClock serverClock;
    private readonly IProgramVerifier programVerifier;
    private readonly ILogger<AccessGate> logger;

    public AccessGate(
        ILicenseApiClient apiClient,
        IServerClock serverClock,
        IProgramVerifier programVerifier,
        ILogger<AccessGate> logger)
    {
        this.apiClient = apiClient;
        this.serverClock = serverClock;
        this.programVerifier = programVerifier;
        this.logger = logger;
    }

    public async Task<AccessDecision> VerifyLicenseAsync(string key, CancellationToken cancellationToken)
    {
        LicenseCheckResult result = await this.apiClient.ValidateAsync(key, cancellationToken).ConfigureAwait(false);

        if (!result.IsValid)
        {
            // Invalid results skip clock synchronization; ToDecision only picks the refusal state
            // and message from the outcome.
            return ToDecision(result);
        }

        // The null-forgiving operator relies on a valid result carrying a grant, as
        // LicenseApiClient.Interpret builds one only for the Valid outcome.
        LicenseGrant grant = result.Grant!;
        // Synchronization must come before the expiry test below, so that UtcNow reflects the
        // server time just received rather than the local clock.
        this.serverClock.Synchronize(grant.ServerTimeUtc, result.RoundTrip);

        // The comparison is inclusive: a grant whose expiry equals the current server time is
        // already denied.
        if (grant.ExpiresAtUtc <= this.serverClock.UtcNow)
        {
            return AccessDecision.Denied(AccessState.AccessExpired, "Votre accès a expiré.");
        }

        return new AccessDecision(AccessState.Authorized, "Accès autorisé.", grant);
    }

    public async Task<LaunchAuthorization> AuthorizeLaunchAsync(
        string key, ProgramEntry program, CancellationToken cancellationToken)
    {
        // License verification runs first, so an unauthorized key never reaches the file checks or
        // the token request.
        AccessDecision decision = await this.VerifyLicenseAsync(key, cancellationToken).ConfigureAwait(false);
        if (!decision.IsAuthorized)
        {
            this.logger.LogInformation("Lancement refusé : {State}.", decision.State);
            return new LaunchAuthorization(decision, null);
        }

        // The key is forwarded to the verifier; implementations that keep the interface default
        // ignore it.
        ExecutableVerification identity = await this.programVerifier.VerifyAsync(program, key, cancellationToken).ConfigureAwait(false);
        if (!identity.IsValid)
        {
            this.logger.LogInformation("Lancement refusé : exécutable {Status}.", identity.Status);
            return new LaunchAuthorization(AccessDecision.Denied(ToState(identity.Status), identity.Message), null);
        }

        // From here this method owns the executable: it goes to the caller on the two accepting
        // branches and is disposed on both refusal branches below.
        var executable = identity.Executable!;
        LaunchTokenResult token = await this.apiClient.CreateLaunchTokenAsync(
            key, executable.Sha256, cancellationToken).ConfigureAwait(false);

        switch (token.Outcome)
        {
            case LaunchTokenOutcome.Issued:
                executable.LaunchToken = token.Token;
                return new LaunchAuthorization(decision, executable);

            // This outcome comes from the interface default implementation and from HTTP 404 or
            // 405 responses in LicenseApiClient.
            case LaunchTokenOutcome.NotSupportedByServer:
                // Le serveur ne gère pas les jetons : lancement sans jeton.
                return new LaunchAuthorization(decision, executable);

            case LaunchTokenOutcome.Denied:
                executable.Dispose();
                return new LaunchAuthorization(
                    AccessDecision.Denied(AccessState.InvalidKey, "Clé invalide, expirée ou révoquée."), null);

            // Covers ServerUnavailable, which LicenseApiClient also returns for a malformed token,
            // a timeout or an unexpected status code.
            default:
                executable.Dispose();
                return new LaunchAuthorization(
                    AccessDecision.Denied(AccessState.ServerUnavailable, "Le serveur de licences est injoignable. Réessayez plus tard."),
                    null);
        }
    }

    private static AccessDecision ToDecision(LicenseCheckResult result)
    {
        // Timeout and ServerUnavailable share one state but keep distinct messages;
        // InvalidResponse and any unlisted outcome fall to InvalidServerResponse.
        return result.Outcome switch
        {
            LicenseCheckOutcome.Invalid => AccessDecision.Denied(AccessState.InvalidKey, "Clé invalide, expirée ou révoquée."),
            LicenseCheckOutcome.Expired => AccessDecision.Denied(AccessState.Expired, "Cette clé a expiré."),
            LicenseCheckOutcome.Revoked => AccessDecision.Denied(AccessState.Revoked, "Cette clé a été révoquée."),
            LicenseCheckOutcome.ServerUnavailable => AccessDecision.Denied(AccessState.ServerUnavailable, "Le serveur de licences est injoignable. Réessayez plus tard."),
            LicenseCheckOutcome.Timeout => AccessDecision.Denied(AccessState.ServerUnavailable, "Le serveur de licences n'a pas répondu à temps."),
            LicenseCheckOutcome.RateLimited => AccessDecision.Denied(AccessState.TooManyAttempts, "Trop de tentatives. Patientez avant de réessayer."),
            _ => AccessDecision.Denied(AccessState.InvalidServerResponse, "La réponse du serveur est invalide. Accès refusé."),
        };
    }

    private static AccessState ToState(ExecutableCheckStatus status)
    {
        // OutsideFolder and WrongExtension collapse into one state; any status not listed becomes
        // ConfigurationError.
        return status switch
        {
            ExecutableCheckStatus.NotFound => AccessState.ProgramNotFound,
            ExecutableCheckStatus.AccessDenied => AccessState.FileAccessDenied,
            ExecutableCheckStatus.OutsideFolder or ExecutableCheckStatus.WrongExtension => AccessState.ProgramOutsideFolder,
            ExecutableCheckStatus.NotAllowlisted => AccessState.ProgramNotAllowed,
            ExecutableCheckStatus.Modified => AccessState.ProgramModified,
            ExecutableCheckStatus.DownloadFailed => AccessState.DownloadFailed,
            _ => AccessState.ConfigurationError,
        };
    }
}
