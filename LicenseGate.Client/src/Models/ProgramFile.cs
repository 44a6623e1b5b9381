namespace LicenseGate.Client.Models;

/// <summary>
/// A program file found on disk.
/// </summary>
/// <param name="FileName">The file name.</param>
/// <param name="FullPath">The full path of the file.</param>
/// <param name="SizeBytes">The file size in bytes.</param>
/// <param name="LastWriteTimeUtc">The time the file was last written.</param>
public sealed record ProgramFile(string FileName, string FullPath, long SizeBytes, DateTimeOffset LastWriteTimeUtc);
