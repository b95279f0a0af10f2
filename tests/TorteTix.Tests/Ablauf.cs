/*
 * Test helpers that replay a user's page actions through the real application services, each as an
 * extension on Umgebung. Every step opens an edit session from a service, copies values onto the
 * session's entity, and then saves or fixes it. The session is disposed when the method ends.
 * Tests chain them by passing returned ids along: first the company profile is saved, then a
 * customer is created, then documents are created for that customer.
 */
using TorteTix.Application.Belege;
using TorteTix.Application.Stammdaten;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Tests;

/// <summary>Schritte, wie sie ein Nutzer auf den Seiten ausführt – über die echten Dienste.</summary>
internal static class Ablauf
{
    public static async Task FirmenprofilSpeichernAsync(this Umgebung u, Action<Firmenprofil>? anpassen = null)
    {
        await using var bearbeitung = await u.Dienst<FirmenprofilService>().BearbeitenAsync();
        var vorlage = Testdaten.Firmenprofil();
        // The tweak is applied to the template, not to the session's entity, so it only takes
        // effect through the fields copied below.
        anpassen?.Invoke(vorlage);
        var p = bearbeitung.Entitaet;
        (p.Firmenname, p.Inhaber, p.Anschrift, p.Steuernummer, p.UstIdNr, p.Bankname, p.Iban, p.Bic, p.Telefon, p.Email, p.IstKleinunternehmer) =
            (vorlage.Firmenname, vorlage.Inhaber, vorlage.Anschrift, vorlage.Steuernummer, vorlage.UstIdNr, vorlage.Bankname, vorlage.Iban, vorlage.Bic, vorlage.Telefon, vorlage.Email, vorlage.IstKleinunternehmer);
        await bearbeitung.SpeichernAsync();
    }

    public static async Task<int> KundeAnlegenAsync(this Umgebung u, Kunde? vorlage = null)
    {
        await using var bearbeitung = await u.Dienst<KundenService>().NeuAsync();
        var k = bearbeitung.Entitaet;
        vorlage ??= Testdaten.Kunde();
        (k.Typ, k.Firmenname, k.Vorname, k.Nachname, k.Rechnungsadresse, k.Email, k.UstIdNr, k.LeitwegId) =
            (vorlage.Typ, vorlage.Firmenname, vorlage.Vorname, vorlage.Nachname, vorlage.Rechnungsadresse, vorlage.Email, vorlage.UstIdNr, vorlage.LeitwegId);
        await bearbeitung.SpeichernAsync();
        // The id is read only after saving and is what later calls pass as kundeId.
        return k.Id;
    }

    /// <summary>Legt einen Entwurf mit Positionen an, speichert ihn und schreibt ihn auf Wunsch fest.</summary>
    public static async Task<int> BelegAnlegenAsync(this Umgebung u, Belegart art, int kundeId, bool festschreiben = true,
        Action<Beleg>? anpassen = null, params (decimal Menge, decimal Preis, Steuersatz Satz)[] positionen)
    {
        var belege = u.Dienst<BelegService>();
        await using var bearbeitung = await belege.NeuAsync(art);
        var b = bearbeitung.Entitaet;
        b.KundeId = kundeId;
        // Without explicit positions, two defaults are used: 250 at the standard rate plus 3 ×
        // 19.99 = 59.97 at the reduced rate. The tests expect these as 309.97 net and 361.67
        // gross.
        if (positionen.Length == 0) positionen = [(1, 250m, Steuersatz.Regelsatz), (3, 19.99m, Steuersatz.Ermaessigt)];
        foreach (var (menge, preis, satz) in positionen)
            b.Positionen.Add(new BelegPosition { Bezeichnung = "Torte " + preis, Menge = menge, Einzelpreis = preis, Steuersatz = satz });
        // Runs after the positions are added, so callers can still override dates or the tax case
        // before the document is saved or fixed.
        anpassen?.Invoke(b);
        if (festschreiben)
            await belege.FestschreibenAsync(bearbeitung);
        else
            await bearbeitung.SpeichernAsync();
        return b.Id;
    }

    public static async Task<Beleg> BelegLadenAsync(this Umgebung u, int id)
    {
        await using var bearbeitung = await u.Dienst<BelegService>().BearbeitenAsync(id);
        // Callers read the returned entity after its session has already been disposed.
        return bearbeitung.Entitaet;
    }
}
