/*
 * Tests sending by e-mail through a local aiosmtpd server: storing the account with a protected
 * password, text templates per Beleg type, the test mail, and sending a locked invoice with its
 * attachments. Each test saves the company profile first, and the account defaults and the sender
 * come from that profile. Assertions check the server's printed output for recipients and file
 * names, and the send log for success and failure. Stopping the server midway turns the following
 * send into the failure case.
 */
using Microsoft.EntityFrameworkCore;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Versand;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Versand;
using TorteTix.Infrastructure.Persistence;

namespace TorteTix.Tests;

public class VersandTests : IAsyncLifetime
{
    private Umgebung _u = null!;
    /// <summary>
    /// The server is started once for each test instance, before InitializeAsync.
    /// </summary>
    private readonly SmtpTestserver _server = new();
    private VersandEinstellungenService Einstellungen => _u.Dienst<VersandEinstellungenService>();
    private VersandService Versand => _u.Dienst<VersandService>();

    public async Task InitializeAsync()
    {
        _u = await Umgebung.StartenAsync();
        await _u.FirmenprofilSpeichernAsync();
    }

    public async Task DisposeAsync()
    {
        // The server is stopped before the environment is disposed. Tests that stopped it earlier
        // rely on the second call doing nothing.
        _server.Dispose();
        await _u.DisposeAsync();
    }

    /// <summary>
    /// Plain SMTP without encryption to the local server, with the port taken from the server
    /// unless one is passed.
    /// </summary>
    private Task KontoSpeichernAsync(bool kopieAnMich = true, string? passwort = null, int? port = null) =>
        Einstellungen.SpeichernAsync(new EmailEinstellungenDaten("127.0.0.1", port ?? _server.Port, SmtpVerschluesselung.Keine, null,
            "Tortenwerk Müller", "info@tortenwerk.example", kopieAnMich, false), passwort);

    [Fact]
    public async Task Konto_mit_geschuetztem_Passwort_speichern_und_laden()
    {
        var vorschlag = await Einstellungen.LadenAsync();
        // Before anything is saved, the sender address and name are proposed from the company
        // profile and no password is present.
        Assert.Equal(("info@tortenwerk.example", "Tortenwerk Müller", false), (vorschlag.AbsenderEmail, vorschlag.AbsenderName, vorschlag.HatPasswort));

        await KontoSpeichernAsync(passwort: "geheim123");

        var geladen = await Einstellungen.LadenAsync();
        Assert.True(geladen.HatPasswort);
        Assert.Equal(_server.Port, geladen.Port);
        await using var db = await _u.Dienst<IDbContextFactory<TorteTixDbContext>>().CreateDbContextAsync();
        // The stored value does not contain the password in plain text, but the protection service
        // turns it back into the original.
        var gespeichert = (await db.EmailEinstellungen.SingleAsync()).PasswortVerschluesselt!;
        Assert.DoesNotContain("geheim123", gespeichert);
        Assert.Equal("geheim123", _u.Dienst<IGeheimnisSchutz>().Entschuetzen(gespeichert));

        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Einstellungen.SpeichernAsync(
            geladen with { AbsenderEmail = "kein-absender" }, null));
        Assert.Equal("Bitte eine gültige Absender-E-Mail-Adresse angeben.", fehler.Message);
    }

    [Fact]
    public async Task Textvorlagen_je_Belegart_speichern_und_laden()
    {
        // Only the Angebot template is saved, but loading returns one template for every Beleg
        // type. The others fall back to the standard templates.
        await Einstellungen.VorlagenSpeichernAsync([new TextvorlageDaten(Belegart.Angebot, "Angebot {Nummer}", "Hallo {Kunde}")]);

        var vorlagen = await Einstellungen.VorlagenLadenAsync();

        Assert.Equal(Enum.GetValues<Belegart>(), vorlagen.Select(v => v.Belegart));
        var angebot = vorlagen.Single(v => v.Belegart == Belegart.Angebot);
        Assert.Equal(("Angebot {Nummer}", "Hallo {Kunde}"), (angebot.Betreff, angebot.Text));
        Assert.Equal(VersandService.StandardVorlage(Belegart.Rechnung).Betreff, vorlagen.Single(v => v.Belegart == Belegart.Rechnung).Betreff);
        // A subject of only whitespace is refused.
        await Assert.ThrowsAsync<ValidierungsException>(() => Einstellungen.VorlagenSpeichernAsync([new TextvorlageDaten(Belegart.Rechnung, " ", "x")]));
    }

    [Fact]
    public async Task Testmail_erreicht_den_Server_und_ohne_Server_gibt_es_eine_lesbare_Meldung()
    {
        await KontoSpeichernAsync();

        await Versand.TestmailSendenAsync();

        var ausgabe = _server.Nachrichten();
        // The test mail goes to the sender's own address.
        Assert.Contains("recip: info@tortenwerk.example", ausgabe);
        Assert.Contains("Testnachricht", ausgabe);

        _server.Dispose();
        // With the server stopped, the connection error comes back as a validation message with a
        // readable prefix.
        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Versand.TestmailSendenAsync());
        Assert.StartsWith("Die Testnachricht konnte nicht gesendet werden: ", fehler.Message);
    }

    [Fact]
    public async Task Festgeschriebene_Rechnung_per_E_Mail_senden()
    {
        await KontoSpeichernAsync();
        var kunde = Testdaten.Kunde();
        // With a Leitweg-ID the draft carries an XML file next to the PDF; without one only the
        // PDF is attached.
        kunde.LeitwegId = "991-12345-06";
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, await _u.KundeAnlegenAsync(kunde));
        var beleg = await _u.BelegLadenAsync(id);

        var entwurf = await Versand.VorbereitenAsync(id);

        Assert.Equal("einkauf@cafe-sonne.example", entwurf.An);
        Assert.Equal($"Ihre Rechnung {beleg.Nummer} von Tortenwerk Müller", entwurf.Betreff);
        // The gross 361.67 from Testdaten appears in German number format.
        Assert.Contains("361,67 €", entwurf.Text);
        Assert.Contains($"bis zum {beleg.Faellig:dd.MM.yyyy}", entwurf.Text);
        Assert.Equal(2, entwurf.Anhaenge.Count);

        await Versand.SendenAsync(id, entwurf);

        var ausgabe = _server.Nachrichten();
        Assert.Contains("recip: einkauf@cafe-sonne.example", ausgabe);
        // kopieAnMich adds the sender as a second recipient.
        Assert.Contains("recip: info@tortenwerk.example", ausgabe);
        Assert.Contains(entwurf.Anhaenge.Single(a => a.EndsWith(".pdf")), ausgabe);
        Assert.Contains(entwurf.Anhaenge.Single(a => a.EndsWith(".xml")), ausgabe);
        // A successful send leaves one log entry marked as successful.
        Assert.True(Assert.Single(await Versand.ProtokollAsync(id)).Erfolgreich);
    }

    [Fact]
    public async Task Ungueltiger_Empfaenger_Fehlschlag_und_Entwurf_werden_abgelehnt()
    {
        await KontoSpeichernAsync(kopieAnMich: false);
        var kundeId = await _u.KundeAnlegenAsync();
        var id = await _u.BelegAnlegenAsync(Belegart.Rechnung, kundeId);
        var entwurf = await Versand.VorbereitenAsync(id);
        Assert.Equal(["PDF"], entwurf.Anhaenge.Select(a => Path.GetExtension(a).TrimStart('.').ToUpperInvariant()));

        // This address is rejected before sending; the single log entry found below shows that no
        // entry was written for it.
        await Assert.ThrowsAsync<ValidierungsException>(() => Versand.SendenAsync(id, entwurf with { An = "niemand" }));

        _server.Dispose();
        var fehler = await Assert.ThrowsAsync<ValidierungsException>(() => Versand.SendenAsync(id, entwurf));
        Assert.StartsWith("Die E-Mail konnte nicht gesendet werden: ", fehler.Message);
        // A failed send is logged with its error text.
        var eintrag = Assert.Single(await Versand.ProtokollAsync(id));
        Assert.False(eintrag.Erfolgreich);
        Assert.False(string.IsNullOrEmpty(eintrag.Fehler));

        // A draft that was never locked cannot be prepared for sending.
        var entwurfId = await _u.BelegAnlegenAsync(Belegart.Rechnung, kundeId, festschreiben: false);
        await Assert.ThrowsAsync<ValidierungsException>(() => Versand.VorbereitenAsync(entwurfId));
    }
}
