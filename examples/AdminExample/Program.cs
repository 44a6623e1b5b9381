// Exemple de la bibliothèque LicenseGate.Shared : administration des licences et des programmes.
// dotnet run --project examples/AdminExample -- <URL du serveur> <clé d'administration> <fichier.exe>
using LicenseGate.Shared.Admin;
using LicenseGate.Shared.Allowlist;
using LicenseGate.Shared.DTOs;

if (args.Length != 3)
{
    Console.Error.WriteLine("Usage : AdminExample <URL du serveur> <clé d'administration> <fichier.exe>");
    return 2;
}

string filePath = args[2];
string fileName = Path.GetFileName(filePath);
CancellationToken none = CancellationToken.None;

try
{
    using var admin = new AdminApiClient(new Uri(args[0]), args[1]);

    CreateLicenseResponse created = await admin.CreateAsync(
        new CreateLicenseRequest { DurationHours = 24, CreatedBy = "AdminExample" }, none);
    Console.WriteLine($"Licence {created.LicenseId} : clé {created.Key}, expire le {created.ExpiresAtUtc:u}");

    LicenseStatusResponse status = await admin.StatusAsync(created.LicenseId, none);
    Console.WriteLine($"Statut : {status.Status}");
    Console.WriteLine($"Licences sur le serveur : {(await admin.ListAsync(none)).Count}");

    await using (FileStream content = File.OpenRead(filePath))
    {
        ProgramInfoResponse uploaded = await admin.UploadProgramAsync(fileName, content, none);
        Console.WriteLine($"Programme déposé : {uploaded.FileName}, {uploaded.SizeBytes} octets, SHA-256 {uploaded.Sha256}");

        foreach (ProgramInfoResponse program in await admin.ListProgramsAsync(none))
        {
            Console.WriteLine($"  - {program.FileName} ({program.SizeBytes} octets)");
        }

        // The allowlist in the current folder gains the published program.
        string allowlistPath = Path.Combine(Environment.CurrentDirectory, ProgramAllowlist.FileName);
        ProgramAllowlist allowlist = await ProgramAllowlist.LoadAsync(allowlistPath, none);
        allowlist.Upsert(new AllowlistEntry
        {
            FileName = uploaded.FileName!,
            Sha256 = uploaded.Sha256!,
            AddedAtUtc = DateTimeOffset.UtcNow,
        });
        await allowlist.SaveAsync(allowlistPath, none);
        Console.WriteLine($"Liste blanche mise à jour : {allowlistPath}");
    }

    // Revoking twice is no error: the second answer says it already was.
    for (int i = 0; i < 2; i++)
    {
        RevokeLicenseResponse revoked = await admin.RevokeAsync(created.LicenseId, none);
        Console.WriteLine($"Révocation : {revoked.Message} (déjà révoquée : {revoked.AlreadyRevoked})");
    }

    await admin.DeleteProgramAsync(fileName, none);
    Console.WriteLine($"Programme {fileName} supprimé.");
    return 0;
}
catch (Exception exception) when (exception is AdminApiException or ArgumentException or FormatException
                                      or IOException or UnauthorizedAccessException or HttpRequestException)
{
    // A refused URL, a missing file or an unreachable server is reported like an API error.
    Console.Error.WriteLine($"Erreur : {exception.Message}");
    return 1;
}
