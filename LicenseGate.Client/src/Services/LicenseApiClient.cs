/*
 * Calls the license server's validate and launch-token endpoints over HTTP and turns responses
 * into result objects instead of throwing. ValidateAsync times the call, maps non-200 statuses
 * through MapHttpFailure and hands a 200 body to Interpret, which accepts a grant only when every
 * required field is present and consistent. CreateLaunchTokenAsync checks the token's format and
 * separates a refusal, a server without the endpoint, and an unavailable server. Cancellation
 * requested by the caller is not converted into a result.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using LicenseGate.Client.Models;
using LicenseGate.Shared.Constants;
using LicenseGate.Shared.DTOs;
using LicenseGate.Shared.Enums;
using Microsoft.Extensions.Logging;

namespace LicenseGate.Client.Services;

/// <summary>
/// Client HTTP des endpoints de licence. Lecture défensive des champs : une
/// réponse incomplète ou illisible est rejetée sans lever.
/// </summary>
public sealed class LicenseApiClient : ILicenseApiClient
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching, used for both
    /// requests and response parsing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient httpClient;
    private readonly TimeProvider timeProvider;
    private readonly ILogger<LicenseApiClient> logger;

    public LicenseApiClient(HttpClient httpClient, TimeProvider timeProvider, ILogger<LicenseApiClient> logger)
    {
        this.httpClient = httpClient;
        this.timeProvider = timeProvider;
        this.logger = logger;
    }

    public async Task<LicenseCheckResult> ValidateAsync(string key, CancellationToken cancellationToken)
    {
        // Taken before sending so that the round trip measured after the body is read covers the
        // whole exchange; AccessGate passes it to the server clock.
        long started = this.timeProvider.GetTimestamp();

        try
        {
            using HttpResponseMessage response = await httpClient.PostAsJsonAsync(
                "/api/license/validate",
                new ValidateLicenseRequest { Key = key },
                JsonOptions,
                cancellationToken).ConfigureAwait(false);

            // A non-200 status returns before any body is read, so error payloads are never
            // parsed.
            LicenseCheckResult? failure = MapHttpFailure(response.StatusCode);
            if (failure is not null)
            {
                this.logger.LogWarning("Validation : réponse HTTP {StatusCode}.", (int)response.StatusCode);
                return failure;
            }

            ValidateLicenseResponse? body = await response.Content
                .ReadFromJsonAsync<ValidateLicenseResponse>(JsonOptions, cancellationToken)
                .ConfigureAwait(false);

            TimeSpan roundTrip = this.timeProvider.GetElapsedTime(started);
            return Interpret(body, roundTrip);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // HttpClient reports its own timeout as a cancellation; the filter lets a cancellation
            // requested by the caller propagate instead of becoming Timeout.
            this.logger.LogWarning("Validation : délai d'attente dépassé.");
            return LicenseCheckResult.Failure(LicenseCheckOutcome.Timeout);
        }
        catch (HttpRequestException exception)
        {
            // Covers unreachable hosts and connection failures; only the error category is logged.
            this.logger.LogWarning("Validation : serveur injoignable ({ErrorType}).", exception.HttpRequestError);
            return LicenseCheckResult.Failure(LicenseCheckOutcome.ServerUnavailable);
        }
        catch (Exception exception) when (exception is JsonException or NotSupportedException or InvalidOperationException)
        {
            // Thrown while reading or deserializing the body; a 200 with unreadable content counts
            // as InvalidResponse, not as a refusal.
            this.logger.LogWarning("Validation : réponse illisible ({ExceptionType}).", exception.GetType().Name);
            return LicenseCheckResult.Failure(LicenseCheckOutcome.InvalidResponse);
        }
    }

    public async Task<LaunchTokenResult> CreateLaunchTokenAsync(
        string key, string programSha256, CancellationToken cancellationToken)
    {
        try
        {
            using HttpResponseMessage response = await httpClient.PostAsJsonAsync(
                "/api/license/launch-token",
                new LaunchTokenRequest { Key = key, ProgramSha256 = programSha256 },
                JsonOptions,
                cancellationToken).ConfigureAwait(false);

            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    LaunchTokenResponse? body = await response.Content
                        .ReadFromJsonAsync<LaunchTokenResponse>(JsonOptions, cancellationToken)
                        .ConfigureAwait(false);

                    string? token = body?.Token;
                    // Accepted tokens are 1 to 128 characters, start with lgt_ and contain only
                    // ASCII letters, digits, '-' and '_': lgt_a1-b2 passes, lgt_a b fails on the
                    // space. A rejected token yields ServerUnavailable, which AccessGate reports
                    // as an unavailable server rather than an invalid key.
                    if (token is null || token.Length is < 1 or > 128
                        || !token.StartsWith("lgt_", StringComparison.Ordinal)
                        || !token.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_'))
                    {
                        // Une réponse illisible n'est pas un refus métier.
                        return new LaunchTokenResult(LaunchTokenOutcome.ServerUnavailable, null);
                    }

                    return new LaunchTokenResult(LaunchTokenOutcome.Issued, token);

                // A missing endpoint or method means the server does not handle launch tokens;
                // AccessGate then authorizes the launch without one.
                case HttpStatusCode.NotFound:
                case HttpStatusCode.MethodNotAllowed:
                    this.logger.LogWarning("Jeton de lancement : le serveur ne gère pas encore cette fonction.");
                    return LaunchTokenResult.NotSupported;

                // Only these two statuses count as a refusal, which AccessGate reports as an
                // invalid, expired or revoked key.
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Forbidden:
                    return new LaunchTokenResult(LaunchTokenOutcome.Denied, null);

                // Any other status, including 429 and 5xx, is treated as a server incident.
                default:
                    this.logger.LogWarning("Jeton de lancement : réponse HTTP {StatusCode}.", (int)response.StatusCode);
                    return new LaunchTokenResult(LaunchTokenOutcome.ServerUnavailable, null);
            }
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // Timeouts map to ServerUnavailable here without logging, whereas ValidateAsync has a
            // distinct Timeout outcome.
            return new LaunchTokenResult(LaunchTokenOutcome.ServerUnavailable, null);
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException or NotSupportedException or InvalidOperationException)
        {
            this.logger.LogWarning("Jeton de lancement indisponible ({ExceptionType}).", exception.GetType().Name);
            return new LaunchTokenResult(LaunchTokenOutcome.ServerUnavailable, null);
        }
    }

    private static LicenseCheckResult? MapHttpFailure(HttpStatusCode statusCode)
    {
        // Only 200 returns null and lets the body be interpreted; 400 means an invalid key, 429
        // rate limiting, 500 and above an unavailable server. Every other status, such as 201, 401
        // or 404, is an InvalidResponse.
        return statusCode switch
        {
            HttpStatusCode.OK => null,
            HttpStatusCode.BadRequest => LicenseCheckResult.Failure(LicenseCheckOutcome.Invalid),
            HttpStatusCode.TooManyRequests => LicenseCheckResult.Failure(LicenseCheckOutcome.RateLimited),
            _ when (int)statusCode >= 500 => LicenseCheckResult.Failure(LicenseCheckOutcome.ServerUnavailable),
            _ => LicenseCheckResult.Failure(LicenseCheckOutcome.InvalidResponse),
        };
    }

    /// <summary>
    /// La charge utile fait foi — y compris quand elle porte un refus 200. Une
    /// concession incomplète est un contrat rompu, pas une autorisation par
    /// défaut.
    /// </summary>
    private LicenseCheckResult Interpret(ValidateLicenseResponse? body, TimeSpan roundTrip)
    {
        // Valid and a non-default ServerTimeUtc are required even for refusals: a body with valid
        // false but no server time is rejected as InvalidResponse, not reported as Invalid. A null
        // body fails the first pattern.
        if (body?.Valid is not { } valid || body.ServerTimeUtc is not { } serverTime || serverTime == default)
        {
            return this.Incomplete("champs obligatoires absents");
        }

        if (!valid)
        {
            // Any status other than Expired or Revoked, Active included, is reported as Invalid
            // when valid is false.
            LicenseCheckOutcome outcome = body.Status switch
            {
                LicenseValidationStatus.Expired => LicenseCheckOutcome.Expired,
                LicenseValidationStatus.Revoked => LicenseCheckOutcome.Revoked,
                _ => LicenseCheckOutcome.Invalid,
            };

            this.logger.LogInformation("Validation refusée par le serveur : {Outcome}.", outcome);
            return new LicenseCheckResult(outcome, null, roundTrip, body.Message);
        }

        if (body.LicenseId is not { } licenseId || licenseId == Guid.Empty)
        {
            return this.Incomplete("identifiant de licence absent");
        }

        // Expiry must be strictly after the server time: server time 10:00 with expiry 10:00 is
        // rejected here, before AccessGate repeats the check against its synchronized clock.
        if (body.ExpiresAtUtc is not { } expiresAtUtc || expiresAtUtc <= serverTime)
        {
            return this.Incomplete("date d'expiration absente ou incohérente");
        }

        // valid true paired with any status but Active is treated as a broken contract.
        if (body.Status != LicenseValidationStatus.Active)
        {
            return this.Incomplete("statut incohérent");
        }

        this.logger.LogInformation(
            "Licence {LicenseId} validée par le serveur.", LogMasking.MaskLicenseId(licenseId));

        // Both times are normalized to UTC before the grant is built.
        return new LicenseCheckResult(
            LicenseCheckOutcome.Valid,
            new LicenseGrant(licenseId, expiresAtUtc.ToUniversalTime(), serverTime.ToUniversalTime()),
            roundTrip,
            body.Message);
    }

    private LicenseCheckResult Incomplete(string reason)
    {
        // InvalidResponse reaches AccessGate's default branch and becomes InvalidServerResponse.
        this.logger.LogWarning("Réponse serveur rejetée : {Reason}.", reason);
        return LicenseCheckResult.Failure(LicenseCheckOutcome.InvalidResponse);
    }
}
