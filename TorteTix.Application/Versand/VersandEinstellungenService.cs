using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Versand;

/// <summary>
/// Die E-Mail-Einstellungen und die Textvorlagen – der Unterbau der Einrichtung.
/// Das SMTP-Passwort geht ausgepackt herein und liegt verschlüsselt; zurück kommt nie
/// mehr als „ist hinterlegt“.
/// </summary>
public sealed class VersandEinstellungenService
{
    private readonly IAppDbContextFactory dbFactory;
    private readonly IGeheimnisSchutz schutz;

    public VersandEinstellungenService(IAppDbContextFactory dbFactory, IGeheimnisSchutz schutz)
    {
        this.dbFactory = dbFactory;
        this.schutz = schutz;
    }

    /// <summary>
    /// Die E-Mail-Einstellungen. Die Absenderadresse schlägt – bis hier noch keine
    /// eingetragen ist – die Firmen-E-Mail vor, der Absendername die Firma; so muss der
    /// Anmeldende bei der Einrichtung nichts von Hand abtippen.
    /// </summary>
    public async Task<EmailEinstellungenDaten> LadenAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);

        // Only the row with the lowest Id counts as the settings; SpeichernAsync picks the same
        // row, so loading and saving stay on one entity even if more rows exist.
        var gespeichert = await db.EmailEinstellungen.AsNoTracking()
            .OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        if (gespeichert is not null)
        {
            return new EmailEinstellungenDaten(
                gespeichert.SmtpServer, gespeichert.Port, gespeichert.Verschluesselung, gespeichert.Benutzer,
                gespeichert.AbsenderName, gespeichert.AbsenderEmail, gespeichert.KopieAnMich,
                gespeichert.PasswortVerschluesselt is not null);
        }

        // Noch nichts gespeichert: der Vorschlag aus der Firma, sonst Leere.
        var firma = await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
        // Defaults for a first setup: port 587 with STARTTLS, user and sender address taken from
        // the company e-mail, both empty or null when no company profile exists.
        return new EmailEinstellungenDaten(
            SmtpServer: "",
            Port: 587,
            Verschluesselung: SmtpVerschluesselung.StartTls,
            Benutzer: firma?.Email,
            AbsenderName: firma?.Firmenname ?? "",
            AbsenderEmail: firma?.Email ?? "",
            KopieAnMich: true,
            HatPasswort: false);
    }

    /// <summary>
    /// Speichert die E-Mail-Einstellungen. Ein <c>null</c> oder leerer Text beim Passwort
    /// lässt das bisherige stehen – so kann der Anmeldende andere Felder ändern, ohne es
    /// erneut einzutippen.
    /// </summary>
    public async Task SpeichernAsync(EmailEinstellungenDaten daten, string? neuesPasswort,
        CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);

        // Tracked, unlike in LadenAsync, so the assigned fields are written by SaveChangesAsync.
        var gespeichert = await db.EmailEinstellungen.OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        if (gespeichert is null)
        {
            gespeichert = new EmailEinstellungen();
            db.EmailEinstellungen.Add(gespeichert);
        }
        gespeichert.SmtpServer = daten.SmtpServer.Trim();
        gespeichert.Port = daten.Port;
        gespeichert.Verschluesselung = daten.Verschluesselung;
        // Blank user becomes null rather than "", so "no user" has one stored form.
        gespeichert.Benutzer = string.IsNullOrWhiteSpace(daten.Benutzer) ? null : daten.Benutzer.Trim();
        gespeichert.AbsenderName = daten.AbsenderName.Trim();
        gespeichert.AbsenderEmail = daten.AbsenderEmail.Trim();
        gespeichert.KopieAnMich = daten.KopieAnMich;

        // Only a non-empty password replaces the stored one; null or "" keeps the old ciphertext,
        // so HatPasswort stays true. A whitespace-only password is not empty and is encrypted as
        // given, untrimmed.
        if (!string.IsNullOrEmpty(neuesPasswort))
        {
            gespeichert.PasswortVerschluesselt = schutz.Schuetzen(neuesPasswort);
        }

        // Validation runs after all fields, including the password, are set, so it checks the
        // finished entity; on failure SaveChanges is never reached and nothing is written.
        ValidierungsException.WennFehler(gespeichert.Validieren());
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Die Textvorlagen – für jede Belegart die hinterlegte, sonst die eingebaute
    /// Standardfassung; in der Reihenfolge der Belegarten.
    /// </summary>
    public async Task<IReadOnlyList<TextvorlageDaten>> VorlagenLadenAsync(CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var gespeichert = await db.Textvorlagen.AsNoTracking().ToListAsync(ct);

        // One entry per enum value, so a Belegart without a stored template still gets the
        // built-in standard text.
        return Enum.GetValues<Belegart>()
            .Select(art =>
            {
                // If several stored templates share a Belegart, the first one returned wins.
                var vorhanden = gespeichert.FirstOrDefault(t => t.Belegart == art);
                var (betreff, text) = vorhanden is not null
                    ? (vorhanden.Betreff, vorhanden.Text)
                    : VersandService.StandardVorlage(art);
                return new TextvorlageDaten(art, betreff, text);
            })
            .ToList();
    }

    /// <summary>Speichert die Vorlagen – je Belegart eine, mit Betreff und Text.</summary>
    public async Task VorlagenSpeichernAsync(IEnumerable<TextvorlageDaten> vorlagen,
        CancellationToken ct = default)
    {
        await using var db = await dbFactory.CreateAsync(ct);
        var gespeichert = await db.Textvorlagen.ToListAsync(ct);

        foreach (var daten in vorlagen)
        {
            // One blank subject aborts the whole call before SaveChangesAsync, so templates
            // earlier in the list are not saved either.
            if (string.IsNullOrWhiteSpace(daten.Betreff))
            {
                throw new ValidierungsException(
                    $"Die Vorlage für „{daten.Belegart.Bezeichnung()}“ braucht einen Betreff.");
            }

            // A repeated Belegart in the input updates the same entity; the last one wins.
            var vorlage = gespeichert.FirstOrDefault(t => t.Belegart == daten.Belegart);
            if (vorlage is null)
            {
                vorlage = new Textvorlage { Belegart = daten.Belegart };
                db.Textvorlagen.Add(vorlage);
                gespeichert.Add(vorlage);
            }
            vorlage.Betreff = daten.Betreff;
            vorlage.Text = daten.Text;
        }

        await db.SaveChangesAsync(ct);
    }
}
