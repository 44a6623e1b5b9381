namespace LicenseGate.Shared.DTOs;

/// <summary> Corps d'erreur commun aux routes de l'API. </summary>
public sealed class ErrorResponse
{
    public required string Error { get; init; }
    public required string Message { get; init; }
    public DateTimeOffset? ServerTimeUtc { get; init; }
}

/// <summary> Réponse de la route de santé. </summary>
public sealed class HealthResponse
{
    public required string Status { get; init; }
    public required DateTimeOffset ServerTimeUtc { get; init; }
}
