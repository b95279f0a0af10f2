/*
 * Encrypts text with DPAPI for the current Windows user and returns it as Base64, and Entschuetzen
 * reverses this.
 */
using System.Security.Cryptography;
using System.Text;
using TorteTix.Application.Abstractions;

namespace TorteTix.Infrastructure.Versand;

/// <summary>
/// Schützt Geheimnisse mit der Windows-Data-Protection-API im Geltungsbereich
/// des aktuellen Benutzers.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class DpapiGeheimnisSchutz : IGeheimnisSchutz
{
    /// <summary>
    /// Extra entropy that must match when unprotecting, so changing this string makes every stored
    /// value unreadable.
    /// </summary>
    private static readonly byte[] Zusatz = Encoding.UTF8.GetBytes("TorteTix.Smtp");

    public string Schuetzen(string klartext)
    {
        var geschuetzt = ProtectedData.Protect(Encoding.UTF8.GetBytes(klartext), Zusatz, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(geschuetzt);
    }

    public string? Entschuetzen(string geschuetzt)
    {
        try
        {
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(geschuetzt), Zusatz, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (CryptographicException)
        {
            // Data from another user or with other entropy gives null instead of an exception,
            // while invalid Base64 still throws FormatException.
            return null;
        }
    }
}
