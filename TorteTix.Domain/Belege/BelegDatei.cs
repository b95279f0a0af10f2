using TorteTix.Domain.Common;
using System.Security.Cryptography;

namespace TorteTix.Domain.Belege;

/// <summary>
/// Anlage zu einem festgeschriebenen Beleg – die fertig gerenderte Datei (siehe
/// <see cref="Dateiart"/>). GoBD: Der Inhalt ist mit der <see cref="Sha256"/>-
/// Summe über <see cref="IstUnveraendert"/> prüfbar.
/// </summary>
public class BelegDatei : Entity
{
    public int BelegId { get; set; }

    public Dateiart Art { get; set; }

    /// <summary>Dateiname der Anlage.</summary>
    public string Dateiname { get; set; } = string.Empty;

    public string MimeType { get; set; } = "application/pdf";

    /// <summary>Der Inhalt der fertigen Datei.</summary>
    public byte[] Inhalt { get; set; } = [];

    /// <summary>SHA-256 über <see cref="Inhalt"/>, beim Erstellen festgehalten.</summary>
    public string Sha256 { get; set; } = string.Empty;

    public DateTimeOffset ErstelltAm { get; set; }

    /// <summary>Hält eine fertig gerenderte Datei samt Prüfsumme fest.</summary>
    public static BelegDatei Erstellen(
        int belegId, Dateiart art, string dateiname, string mimeType,
        byte[] inhalt, DateTimeOffset zeitpunkt)
    {
        return new BelegDatei
        {
            BelegId = belegId,
            Art = art,
            Dateiname = dateiname,
            MimeType = mimeType,
            Inhalt = inhalt,
            Sha256 = Convert.ToHexString(SHA256.HashData(inhalt)),
            ErstelltAm = zeitpunkt,
        };
    }

    /// <summary>
    /// This recomputes the hash over the current Inhalt and compares it with the one stored at
    /// creation; it returns false if either has changed since then.
    /// </summary>
    public bool IstUnveraendert() => Sha256 == Convert.ToHexString(SHA256.HashData(Inhalt));
}
