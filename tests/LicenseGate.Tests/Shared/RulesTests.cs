using LicenseGate.Shared.Constants;
using LicenseGate.Shared.Crypto;
using LicenseGate.Shared.Hashing;
using LicenseGate.Tests.Support;

namespace LicenseGate.Tests.Shared;

/// <summary>L4 : format des clés, chiffrement, SHA-256, noms de programmes, URL de l'API.</summary>
public class RulesTests
{
    [Fact]
    public void GeneratedKeyParsesAndInputIsNormalised()
    {
        string key = LicenseKeyFormat.Generate();

        Assert.True(LicenseKeyFormat.TryParse($"  {key.ToLowerInvariant()} ", out string? normalized, out string? lookupId));
        Assert.Equal(key, normalized);
        Assert.Equal(key.Substring(3, LicenseKeyFormat.LookupLength), lookupId);
    }

    [Theory]
    [InlineData("LX-ABCDEFGH-0123456789ABCDEFGHJKMNPQRS")]
    [InlineData("LG-ABCDEFGH-0123456789ABCDEFGHJKMNPQR")]
    [InlineData("LG-ABCDEFGH-0123456789ABCDEFGHJKMNPQRU")]
    [InlineData("")]
    public void MalformedKeyIsRefused(string input)
    {
        Assert.False(LicenseKeyFormat.TryParse(input, out _, out _));
    }

    [Fact]
    public void CipherRoundTripsAndRefusesATamperedBlobOrAnotherKey()
    {
        byte[] plain = "programme"u8.ToArray();
        byte[] blob = ProgramCipher.Encrypt(plain, out byte[] key);

        Assert.True(ProgramCipher.TryDecrypt(blob, key, out byte[] decrypted));
        Assert.Equal(plain, decrypted);
        Assert.False(ProgramCipher.TryDecrypt(blob, new byte[ProgramCipher.KeySize], out _));
        blob[ProgramCipher.NonceSize] ^= 1;
        Assert.False(ProgramCipher.TryDecrypt(blob, key, out decrypted));
        Assert.Empty(decrypted);
    }

    [Fact]
    public async Task FileHashMatchesWhateverTheCaseAndMalformedHashesNever()
    {
        using var temp = new TempFolder();
        var program = new FakeLicenseServer();
        string path = Path.Combine(temp.Path, FakeLicenseServer.FileName);
        await File.WriteAllBytesAsync(path, program.Plain);

        string hash = await FileSha256.ComputeHexAsync(path);

        Assert.Equal(program.Sha256, hash);
        Assert.True(FileSha256.HexEquals(hash.ToLowerInvariant(), hash));
        Assert.False(FileSha256.HexEquals(hash[..63], hash[..63]));
    }

    [Theory]
    [InlineData("outil.exe", true)]
    [InlineData("Mon outil (v2).EXE", true)]
    [InlineData("outil.dll", false)]
    [InlineData("..outil.exe", false)]
    [InlineData("dossier/outil.exe", false)]
    [InlineData(".exe", false)]
    public void ProgramFileNameRule(string fileName, bool valid)
    {
        Assert.Equal(valid, ProgramFileNames.IsValid(fileName));
    }

    [Theory]
    [InlineData("https://licences.example.com", true)]
    [InlineData("http://localhost:5080", true)]
    [InlineData("http://licences.example.com", false)]
    [InlineData("ftp://localhost", false)]
    public void ApiUrlPolicyAcceptsHttpsOrLoopbackOnly(string url, bool allowed)
    {
        Assert.Equal(allowed, ApiUrlPolicy.IsAllowed(url));
    }
}
