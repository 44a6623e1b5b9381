namespace LicenseGate.Client.Models;

/// <summary>
/// A detected program together with its digest and trust classification.
/// </summary>
/// <param name="FileName">The program's file name.</param>
/// <param name="SizeBytes">The file size in bytes.</param>
/// <param name="LastWriteTimeUtc">The time the file was last written.</param>
/// <param name="Sha256">The file's SHA-256 digest.</param>
/// <param name="Trust">The program's trust classification.</param>
public sealed record ProgramEntry(string FileName, long SizeBytes, DateTimeOffset LastWriteTimeUtc, string Sha256,
    ProgramTrust Trust);
