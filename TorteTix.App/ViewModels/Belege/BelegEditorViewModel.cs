/*
 * Edits a document (an offer, an invoice or a correction) through observable properties that the
 * constructor copies from the entity held by the Bearbeitung. Each position is wrapped in a
 * PositionViewModel, and any change to a position or to the tax case recalculates the totals and
 * tax lines. Edits stay in the view model until Uebertragen writes them back into the entity,
 * which happens before change checks, saving and locking. Once the entity is locked, Uebertragen
 * does nothing. Choosing a customer loads that customer's data asynchronously, and changing the
 * document date shifts the due date and valid-until date.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TorteTix.Application.Belege;
using TorteTix.Application.Common;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>
/// Bearbeitet einen Beleg. Was festgeschrieben ist, ist gesperrt.
/// </summary>
public partial class BelegEditorViewModel : ObservableObject
{
    private readonly Bearbeitung<Beleg> _bearbeitung;
    private readonly BelegService _service;
    private readonly EditorVorgaben _vorgaben;
    /// <summary>
    /// True only while the constructor fills the properties. This keeps OnKundeIdChanged from
    /// reloading the customer and OnDatumChanged from shifting dates for the initial values.
    /// </summary>
    private readonly bool _laedt;
    /// <summary>
    /// Stays 0 until a customer is taken over. It only seeds the discount of positions added later;
    /// existing positions keep their own discount.
    /// </summary>
    private decimal _standardRabatt;

    public ObservableCollection<PositionViewModel> Positionen { get; } = [];

    [ObservableProperty] private int? kundeId;
    [ObservableProperty] private string empfaenger = string.Empty;
    [ObservableProperty] private DateTime? datum;
    [ObservableProperty] private DateTime? leistungVon;
    [ObservableProperty] private DateTime? leistungBis;
    [ObservableProperty] private DateTime? faellig;
    [ObservableProperty] private DateTime? gueltigBis;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SteuerHinweis))] private Steuerfall steuerfall;
    [ObservableProperty] private string? betreff;
    [ObservableProperty] private string? kopftext;
    [ObservableProperty] private string? fusstext;

    [ObservableProperty] private IReadOnlyList<Steuerzeile> steuerzeilen = [];
    [ObservableProperty] private decimal summeNetto;
    [ObservableProperty] private decimal summeBrutto;

    public BelegEditorViewModel(Bearbeitung<Beleg> bearbeitung, BelegService service, EditorVorgaben vorgaben)
    {
        _bearbeitung = bearbeitung;
        _service = service;
        _vorgaben = vorgaben;

        _laedt = true;
        var b = bearbeitung.Entitaet;
        // A KundeId of 0 means no customer and is shown as null; Uebertragen maps null back to 0.
        KundeId = b.KundeId == 0 ? null : b.KundeId;
        Empfaenger = EmpfaengerText(b);
        Datum = Zeit(b.Datum);
        LeistungVon = Zeit(b.LeistungVon);
        LeistungBis = Zeit(b.LeistungBis);
        Faellig = Zeit(b.Faellig);
        GueltigBis = Zeit(b.GueltigBis);
        Steuerfall = b.Steuerfall;
        Betreff = b.Betreff;
        Kopftext = b.Kopftext;
        Fusstext = b.Fusstext;

        foreach (var position in b.Positionen.OrderBy(p => p.Position))
            Positionen.Add(new PositionViewModel(position, Neuberechnen));
        // Subscribed only after the initial positions are added, so loading does not recalculate
        // once per position. After that, every add, remove or move renumbers and recalculates.
        Positionen.CollectionChanged += (_, _) => Neuberechnen();

        _laedt = false;
        // Setting Steuerfall above already recalculated while the list was still empty, so the
        // totals are computed again here with all positions present.
        Neuberechnen();
    }

    public Beleg Beleg => _bearbeitung.Entitaet;

    public Belegart Art => Beleg.Art;

    public bool IstAngebot => Art == Belegart.Angebot;
    public bool IstRechnung => !IstAngebot;

    /// <summary>
    /// Festgeschriebene Belege sind gesperrt und lassen sich nur noch stornieren.
    /// </summary>
    public bool IstGesperrt => Beleg.IstFestgeschrieben;
    public bool IstBearbeitbar => !IstGesperrt;

    public bool MussNeuGeladenWerden => _bearbeitung.MussNeuGeladenWerden;

    public string DatumBezeichnung => IstAngebot ? "Angebotsdatum" : "Rechnungsdatum";

    /// <summary>
    /// Example: a numbered invoice shows its type name plus the number. An unsaved offer (Id 0)
    /// shows "Neues Angebot", and a saved offer without a number shows "Angebotsentwurf".
    /// </summary>
    public string Titel => Beleg.Nummer is { } nummer
        ? $"{Art.Bezeichnung()} {nummer}"
        : Beleg.Id == 0
            ? (IstAngebot ? "Neues Angebot" : "Neue Rechnung")
            : (IstAngebot ? "Angebotsentwurf" : "Rechnungsentwurf");

    /// <summary>
    /// For a locked offer without an Angebotsstatus, GetValueOrDefault falls back to the enum's
    /// default value.
    /// </summary>
    public string StatusText => IstGesperrt
        ? Beleg.IstStorniert ? "Storniert"
          : Art == Belegart.Angebot ? Beleg.Zustand.Angebotsstatus.GetValueOrDefault().Bezeichnung()
          : Art == Belegart.Rechnungskorrektur ? "Korrektur"
          : "Festgeschrieben"
        : "Entwurf";

    /// <summary>Wofür der Beleg steht, neben der Bearbeitbarkeit.</summary>
    public string? Hinweis
    {
        get
        {
            var hinweise = new List<string>();

            if (Beleg.VorgaengerNummer is { } vorgaenger)
                hinweise.Add(Art switch
                {
                    Belegart.Rechnung => $"Erstellt aus Angebot {vorgaenger}.",
                    Belegart.Rechnungskorrektur => $"Storniert Rechnung {vorgaenger} vom {Beleg.VorgaengerDatum:dd.MM.yyyy}.",
                    _ => $"Bezug: {vorgaenger}."
                });

            // Cancellation is checked first, so a cancelled invoice shows the cancellation note
            // instead of its locking date.
            if (Beleg.IstStorniert)
                hinweise.Add($"Diese Rechnung wurde durch {Beleg.Zustand.StorniertDurchNummer} storniert.");
            else if (IstGesperrt && Art == Belegart.Angebot)
                hinweise.Add($"Abgeschlossen am {Beleg.FestgeschriebenAm?.LocalDateTime:dd.MM.yyyy} – Inhalt nicht mehr änderbar.");
            else if (IstGesperrt && Art == Belegart.Rechnungskorrektur)
                hinweise.Add($"Festgeschrieben am {Beleg.FestgeschriebenAm?.LocalDateTime:dd.MM.yyyy} – nicht mehr änderbar (GoBD).");
            else if (IstGesperrt)
                hinweise.Add($"Festgeschrieben am {Beleg.FestgeschriebenAm?.LocalDateTime:dd.MM.yyyy} – nicht mehr änderbar (GoBD). Korrekturen nur per Storno.");

            return hinweise.Count == 0 ? null : string.Join(" ", hinweise);
        }
    }

    public string SteuerHinweis => Steuerfall.Hinweistext();

    async partial void OnKundeIdChanged(int? value)
    {
        // Ignores loading and clearing the customer; clearing keeps the recipient text and other
        // values as they are.
        if (_laedt || value is not { } id) return;
        // The setter returns at once and the customer's data arrives later; an error reaches the
        // global handler instead of being lost.
        await KundeUebernehmenAsync(id);
    }

    /// <summary>
    /// Kunde übernimmt Empfängeradresse, Steuerfall und Rabatt.
    /// </summary>
    private async Task KundeUebernehmenAsync(int kundeId)
    {
        var kunde = await _service.KundeLadenAsync(kundeId);
        // If the user picks another customer while this one loads, the stale result is dropped. An
        // unknown customer changes nothing.
        if (kunde is null || KundeId != kundeId) return;

        Empfaenger = EmpfaengerText(kunde);
        _standardRabatt = kunde.EffektiverRabatt;
        // Assigning Steuerfall triggers OnSteuerfallChanged and thus a recalculation.
        Steuerfall = Belegrechnung.SteuerfallVorschlag(_vorgaben.IstKleinunternehmer, kunde);

        // Offers get no due date. Example: invoice date 1 March and a payment term of 14 days give
        // 15 March.
        if (IstRechnung && Datum is { } rechnungsdatum)
            Faellig = rechnungsdatum.AddDays(kunde.EffektivesZahlungsziel(_vorgaben.StandardZahlungszielTage));
    }

    public void FreiePositionHinzufuegen() => Positionen.Add(
        new PositionViewModel(new BelegPosition { RabattProzent = _standardRabatt }, Neuberechnen));

    public void ArtikelHinzufuegen(Artikel artikel) => Positionen.Add(
        new PositionViewModel(BelegPosition.AusArtikel(artikel, _standardRabatt), Neuberechnen));

    public void PositionEntfernen(PositionViewModel position) => Positionen.Remove(position);

    public void PositionVerschieben(PositionViewModel position, int richtung)
    {
        var index = Positionen.IndexOf(position);
        var ziel = index + richtung;
        // Example: the first position (index 0) with richtung -1 gives ziel -1 and is left in
        // place. A position not in the list gives index -1 and is ignored.
        if (index < 0 || ziel < 0 || ziel >= Positionen.Count) return;
        Positionen.Move(index, ziel);
    }

    public bool HatAenderungen
    {
        get
        {
            if (IstGesperrt) return false;
            // The getter has a side effect: it writes pending edits into the entity before asking
            // the Bearbeitung. A locked document reports no changes without writing anything.
            Uebertragen();
            return _bearbeitung.HatAenderungen;
        }
    }

    public async Task SpeichernAsync()
    {
        // Edits live only in the view model until they are transferred, so skipping this would
        // save stale values.
        Uebertragen();
        await _bearbeitung.SpeichernAsync();
    }

    public async Task FestschreibenAsync()
    {
        Uebertragen();
        await _service.FestschreibenAsync(_bearbeitung);
    }

    public ValueTask SchliessenAsync() => _bearbeitung.DisposeAsync();

    private void Neuberechnen()
    {
        // Numbers follow the collection order, starting at 1, so moving or removing a position
        // renumbers the rest.
        for (var i = 0; i < Positionen.Count; i++)
            Positionen[i].Nr = i + 1;

        var summen = Belegrechnung.Berechnen(Positionen.Select(p => p.Werte), Steuerfall);

        SummeNetto = summen.Netto;
        SummeBrutto = summen.Brutto;

        // Any tax case other than Regelbesteuerung shows a single zero tax line. Otherwise there
        // is one line per tax group, and the format 0.## drops trailing zeros, so 7.00 prints as
        // 7.
        Steuerzeilen = Steuerfall != Steuerfall.Regelbesteuerung
            ? [new Steuerzeile("Umsatzsteuer", 0m)]
            : [.. summen.Gruppen.Select(g =>
                new Steuerzeile($"zzgl. {g.Prozent:0.##} % USt auf {g.Netto:C}", g.Steuer))];
    }

    public void InEntitaetUebertragen() => Uebertragen();

    private void Uebertragen()
    {
        if (IstGesperrt) return;

        var b = Beleg;
        b.KundeId = KundeId ?? 0;
        // The document date cannot be cleared; an empty picker keeps the previous date.
        b.Datum = Tag(Datum) ?? b.Datum;
        b.LeistungVon = Tag(LeistungVon);
        b.LeistungBis = Tag(LeistungBis);
        b.Faellig = Tag(Faellig);
        b.GueltigBis = Tag(GueltigBis);
        b.Steuerfall = Steuerfall;
        // Blank texts are stored as null rather than as whitespace.
        b.Betreff = Leer(Betreff);
        b.Kopftext = Leer(Kopftext);
        b.Fusstext = Leer(Fusstext);

        // Each position writes its own edits first, so the list below works with current entities.
        foreach (var position in Positionen)
            position.Uebertragen();

        // Synchronises the entity's list: entities no longer in the view model are removed, new
        // ones are added, and the list is sorted by Position.
        var aktuelle = Positionen.Select(p => p.Entitaet).ToList();
        b.Positionen.RemoveAll(p => !aktuelle.Contains(p));
        foreach (var position in aktuelle.Where(p => !b.Positionen.Contains(p)))
            b.Positionen.Add(position);
        b.Positionen.Sort((x, y) => x.Position.CompareTo(y.Position));
    }

    private static string EmpfaengerText(Beleg b)
    {
        // Without a recipient name the whole address is left out.
        if (string.IsNullOrWhiteSpace(b.EmpfaengerName)) return string.Empty;
        var adresse = b.Empfaengeradresse;
        // Blank parts are dropped, and the country line appears only outside Germany. Example:
        // name, street and "10115 Berlin" give three lines.
        return string.Join(Environment.NewLine, new[]
        {
            b.EmpfaengerName,
            adresse.Zusatz,
            adresse.Strasse,
            $"{adresse.Plz} {adresse.Ort}".Trim(),
            adresse.Land == Laender.Deutschland ? null : Laender.Finden(adresse.Land)?.Name
        }.Where(z => !string.IsNullOrWhiteSpace(z)));
    }

    /// <summary>
    /// Unlike the document version, this adds a VAT ID line when the customer has one.
    /// </summary>
    private static string EmpfaengerText(Kunde k) => string.Join(Environment.NewLine, new[]
    {
        k.Anzeigename,
        k.Rechnungsadresse.Zusatz,
        k.Rechnungsadresse.Strasse,
        $"{k.Rechnungsadresse.Plz} {k.Rechnungsadresse.Ort}".Trim(),
        k.Rechnungsadresse.Land == Laender.Deutschland ? null : Laender.Finden(k.Rechnungsadresse.Land)?.Name,
        string.IsNullOrWhiteSpace(k.UstIdNr) ? null : $"USt-IdNr. {k.UstIdNr}"
    }.Where(z => !string.IsNullOrWhiteSpace(z)));

    /// <summary>
    /// Zeit sets the time to midnight, and Tag drops the time part again.
    /// </summary>
    private static DateTime? Zeit(DateOnly? tag) => tag?.ToDateTime(TimeOnly.MinValue);
    private static DateOnly? Tag(DateTime? zeit) => zeit is { } z ? DateOnly.FromDateTime(z) : null;
    private static string? Leer(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;

    partial void OnDatumChanged(DateTime? oldValue, DateTime? newValue)
    {
        // Only reacts when both the old and the new date exist. Example: moving the date from the
        // 1st to the 5th moves a due date on the 15th to the 19th.
        if (_laedt || oldValue is not { } alt || newValue is not { } neu) return;

        // Days counts whole days, and any leftover time part is truncated.
        var verschiebung = (neu - alt).Days;
        if (Faellig is { } faellig) Faellig = faellig.AddDays(verschiebung);
        if (GueltigBis is { } gueltig) GueltigBis = gueltig.AddDays(verschiebung);
    }

    partial void OnSteuerfallChanged(Steuerfall value) => Neuberechnen();
}
