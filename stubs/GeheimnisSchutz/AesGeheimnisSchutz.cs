// Stand-in for Windows DPAPI (ProtectedData, user scope), which exists only on Windows. The tests register it
// where !OperatingSystem.IsWindows(); the program itself keeps using DpapiGeheimnisSchutz on Windows.
// It really protects: AES-GCM with a key that lives as long as the process, stored as Base64 of nonce, tag and
// ciphertext. Like the DPAPI version, text it cannot unprotect gives null.
using System.Security.Cryptography;
using System.Text;
using TorteTix.Application.Abstractions;

namespace TorteTix.Stubs.GeheimnisSchutz;

public sealed class AesGeheimnisSchutz : IGeheimnisSchutz
{
    private static readonly byte[] Schluessel = RandomNumberGenerator.GetBytes(32);

    public string Schuetzen(string klartext)
    {
        var klar = Encoding.UTF8.GetBytes(klartext);
        var nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
        var tag = new byte[AesGcm.TagByteSizes.MaxSize];
        var geheim = new byte[klar.Length];
        using var aes = new AesGcm(Schluessel, tag.Length);
        aes.Encrypt(nonce, klar, geheim, tag);
        return Convert.ToBase64String([.. nonce, .. tag, .. geheim]);
    }

    public string Entschuetzen(string geschuetzt)
    {
        try
        {
            var daten = Convert.FromBase64String(geschuetzt);
            var nonce = daten[..AesGcm.NonceByteSizes.MaxSize];
            var tag = daten[nonce.Length..(nonce.Length + AesGcm.TagByteSizes.MaxSize)];
            var geheim = daten[(nonce.Length + tag.Length)..];
            var klar = new byte[geheim.Length];
            using var aes = new AesGcm(Schluessel, tag.Length);
            aes.Decrypt(nonce, geheim, tag, klar);
            return Encoding.UTF8.GetString(klar);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or ArgumentException)
        {
            return null!;
        }
    }
}
