/*
 * Prepares, sends and logs emails that carry a document's stored files. VorbereitenAsync builds an
 * editable draft from the stored template for the document kind, or from StandardVorlage, with
 * placeholders filled from the document. SendenAsync takes that draft, reloads the attachments and
 * the mail settings, and writes a Versandprotokoll entry whether sending worked or not.
 * ProtokollAsync reads those entries back. Every method opens and disposes its own database
 * context, and ZugangLadenAsync supplies the decrypted SMTP access for both real and test mails.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Application.Belege;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Versand;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Versand;

/// <summary>Versand von Belegdokumenten per E-Mail.</summary>
public sealed class VersandService(IAppDbContextFactory dbFactory, IMailVersand mail, IGeheimnisSchutz schutz,
    DokumentService dokumente, TimeProvider zeit)
{
    /// <summary>Standard-Betreff und -Text, wenn keine Vorlage für die Belegart existiert.</summary>
    public static (string Betreff, string Text) StandardVorlage(Belegart art) => art switch
    {
        Belegart.Angebot => ("Ihr Angebot {Nummer} von {Firma}",
            "Guten Tag,\n\nvielen Dank für Ihre Anfrage. Anbei erhalten Sie unser Angebot {Nummer} über {Betrag}.\n" +
            "Es ist gültig bis {GueltigBis}.\n\nBei Fragen sind wir gerne für Sie da.\n\nMit freundlichen Grüßen\n{Firma}"),
        Belegart.Rechnungskorrektur => ("Rechnungskorrektur {Nummer} von {Firma}",
            "Guten Tag,\n\nanbei erhalten Sie die Rechnungskorrektur {Nummer} über {Betrag}.\n\nMit freundlichen Grüßen\n{Firma}"),
        _ => ("Ihre Rechnung {Nummer} von {Firma}",
            "Guten Tag,\n\nvielen Dank für Ihren Auftrag. Anbei erhalten Sie unsere Rechnung {Nummer} über {Betrag}.\n" +
            "Bitte überweisen Sie den Betrag bis zum {Faellig}.\n\nDie Rechnung enthält eine elektronische Rechnung im ZUGFeRD-Format.\n\n" +
            "Mit freundlichen Grüßen\n{Firma}")
    };

    /// <summary>Bereitet den Versand vor: Empfänger aus dem Beleg, Vorlage mit Platzhaltern, gespeicherte Anhänge.</summary>
    public async Task<VersandEntwurf> VorbereitenAsync(int belegId, CancellationToken ct = default)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);

        // SingleAsync throws when no document has this id.
        Beleg beleg = await db.Belege.AsNoTracking().SingleAsync(b => b.Id == belegId, ct);
        // Drafts are only built for documents whose IstFestgeschrieben flag is set.
        if (!beleg.IstFestgeschrieben)
            throw new ValidierungsException("Nur festgeschriebene bzw. abgeschlossene Belege können versendet werden.");

        // A stored template for the document kind overrides the built-in text. The first match is
        // taken.
        Textvorlage? vorlage = await db.Textvorlagen.AsNoTracking().FirstOrDefaultAsync(t => t.Belegart == beleg.Art, ct);
        (string betreff, string text) = vorlage is not null
            ? (vorlage.Betreff, vorlage.Text)
            : StandardVorlage(beleg.Art);

        // The company name comes from the sender data serialized on the document. It may be null
        // when that data is missing or has no name.
        string? firma = Absender.AusJson(beleg.AbsenderDaten)?.Firmenname;

        // Attachments are loaded here only so their file names can go into the draft. SendenAsync
        // loads them again itself.
        IReadOnlyList<MailAnhang> anhaenge = await AnhaengeAsync(beleg, ct);

        // A document without a recipient address yields an empty "An". SendenAsync rejects that
        // until the user fills it in.
        return new VersandEntwurf(
            beleg.EmpfaengerEmail ?? string.Empty,
            Platzhalter.Ersetzen(betreff, beleg, firma),
            Platzhalter.Ersetzen(text, beleg, firma),
            [.. anhaenge.Select(a => a.Dateiname)]);
    }

    /// <summary>Sendet den Entwurf an die in den E-Mail-Einstellungen hinterlegten Empfänger und protokolliert den Versand.</summary>
    public async Task SendenAsync(int belegId, VersandEntwurf entwurf, CancellationToken ct = default)
    {
        // The address is checked before settings or the database are touched, so an invalid input
        // costs no queries.
        if (!Pruefungen.IstGueltigeEmail(entwurf.An))
            throw new ValidierungsException("Bitte eine gültige Empfänger-E-Mail-Adresse angeben.");

        (EmailEinstellungen einstellungen, SmtpZugang zugang) = await ZugangLadenAsync(ct);

        await using IAppDbContext db = await dbFactory.CreateAsync(ct);

        Beleg beleg = await db.Belege.AsNoTracking().SingleAsync(b => b.Id == belegId, ct);
        // The draft carries only file names, so the actual attachment contents are read fresh here
        // by the same rules.
        IReadOnlyList<MailAnhang> anhaenge = await AnhaengeAsync(beleg, ct);

        // With KopieAnMich set, the sender's own address is passed as the copy recipient.
        // Otherwise null is passed.
        MailNachricht nachricht = new(
            einstellungen.AbsenderName,
            einstellungen.AbsenderEmail,
            entwurf.An.Trim(),
            einstellungen.KopieAnMich ? einstellungen.AbsenderEmail : null,
            entwurf.Betreff,
            entwurf.Text,
            anhaenge);

        // The log entry is filled before sending, so success and failure record the same time,
        // recipient, subject and attachment names.
        Versandprotokoll protokoll = new()
        {
            BelegId = belegId,
            Zeitpunkt = zeit.GetUtcNow(),
            Empfaenger = nachricht.An,
            Betreff = nachricht.Betreff,
            Anhaenge = string.Join(", ", anhaenge.Select(a => a.Dateiname))
        };
        // Cancellation is not caught, so it propagates and no log entry is saved for that attempt.
        try
        {
            await mail.SendenAsync(nachricht, zugang, ct);
            protokoll.Erfolgreich = true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            protokoll.Erfolgreich = false;
            protokoll.Fehler = ex.Message;
        }

        // The entry is saved before any error is raised, so failed attempts stay visible in
        // ProtokollAsync.
        db.Versandprotokolle.Add(protokoll);
        await db.SaveChangesAsync(ct);

        // The failure reaches the caller only after logging, as a ValidierungsException carrying
        // the mail error message.
        if (!protokoll.Erfolgreich)
            throw new ValidierungsException("Die E-Mail konnte nicht gesendet werden: " + protokoll.Fehler);
    }

    public async Task<IReadOnlyList<VersandEintrag>> ProtokollAsync(int belegId, CancellationToken ct = default)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);

        var eintraege = await db.Versandprotokolle.AsNoTracking()
            .Where(v => v.BelegId == belegId)
            .Select(v => new VersandEintrag(v.Zeitpunkt, v.Empfaenger, v.Erfolgreich, v.Fehler))
            .ToListAsync(ct);

        // Entries are ordered newest first in memory, after the database query.
        return [.. eintraege.OrderByDescending(e => e.Zeitpunkt)];
    }

    /// <summary>Sendet eine Testnachricht an den eigenen Absender – zum Prüfen der Zugangsdaten.</summary>
    public async Task TestmailSendenAsync(CancellationToken ct = default)
    {
        (EmailEinstellungen einstellungen, SmtpZugang zugang) = await ZugangLadenAsync(ct);
        try
        {
            await mail.SendenAsync(new MailNachricht(
                einstellungen.AbsenderName,
                einstellungen.AbsenderEmail,
                einstellungen.AbsenderEmail,
                null,
                "TorteTix – Testnachricht",
                "Diese Nachricht bestätigt, dass der E-Mail-Versand aus TorteTix funktioniert.",
                []), zugang, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any send error other than cancellation is turned into a ValidierungsException, so
            // the settings screen can show its message.
            throw new ValidierungsException("Die Testnachricht konnte nicht gesendet werden: " + ex.Message);
        }
    }

    private async Task<IReadOnlyList<MailAnhang>> AnhaengeAsync(Beleg beleg, CancellationToken ct)
    {
        IReadOnlyList<BelegDateiInfo> dateien = await dokumente.DateienAsync(beleg.Id, ct);
        List<MailAnhang> anhaenge = [];
        foreach (BelegDateiInfo info in dateien)
        {
            // Die XRechnung geht nur an E-Rechnungs-Endpunkte – bei der Papierrechnung entfällt sie.
            if (info.Art == Dateiart.XRechnung && string.IsNullOrWhiteSpace(beleg.EmpfaengerLeitwegId))
                continue;
            // Each file's content is loaded with a separate call by its id.
            BelegDatei datei = await dokumente.DateiLadenAsync(info.Id, ct);
            anhaenge.Add(new MailAnhang(datei.Dateiname, datei.MimeType, datei.Inhalt));
        }
        return anhaenge;
    }

    private async Task<(EmailEinstellungen Einstellungen, SmtpZugang Zugang)> ZugangLadenAsync(CancellationToken ct)
    {
        await using IAppDbContext db = await dbFactory.CreateAsync(ct);
        // Only the first settings row by Id is used. Missing settings, or any problem reported by
        // Validieren, stops sending.
        EmailEinstellungen? einstellungen = await db.EmailEinstellungen.AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(ct);
        if (einstellungen is null || einstellungen.Validieren().Count > 0)
            throw new ValidierungsException("Bitte zuerst den E-Mail-Versand unter „Einstellungen“ einrichten.");

        // The stored password is decrypted only when present. Otherwise the SMTP access gets a
        // null password.
        string? passwort = einstellungen.PasswortVerschluesselt is null ? null : schutz.Entschuetzen(einstellungen.PasswortVerschluesselt);
        return (einstellungen, new SmtpZugang(einstellungen.SmtpServer, einstellungen.Port, einstellungen.Verschluesselung, einstellungen.Benutzer, passwort));
    }
}
