/*
 * Drives a reporting screen: it offers the years from AuswertungService, builds twelve month
 * periods, four quarter periods and a whole-year period for the chosen year, loads net revenue per
 * customer and VAT lines, and exports two CSV files through a save dialog. BeimAnzeigenAsync runs
 * first and sets up year and period behind the _laedt guard before one full load. Afterwards a
 * year change rebuilds the periods and reloads everything, while a period or taxation-mode change
 * reloads only the VAT part. Run counters drop results that a newer load has overtaken.
 */
using System.Globalization;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using TorteTix.App.Services;
using TorteTix.Application.Auswertungen;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Common;

namespace TorteTix.App.ViewModels;

public partial class AuswertungenViewModel : ObservableObject
{
    private readonly IDialogService _dialog;
    private readonly TimeProvider _zeit;
    private readonly AuswertungService _auswertung;
    /// <summary>
    /// Fixed German culture, so month names in the period labels do not depend on the machine's
    /// culture.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    public AuswertungenViewModel(AuswertungService auswertung, IDialogService dialog, TimeProvider zeit)
    {
        _auswertung = auswertung;
        _dialog = dialog;
        _zeit = zeit;
    }

    [ObservableProperty] private IReadOnlyList<int> _jahre = Array.Empty<int>();
    [ObservableProperty] private IReadOnlyList<KundenUmsatz> _kundenumsaetze = Array.Empty<KundenUmsatz>();
    [ObservableProperty] private IReadOnlyList<Zeitraum> _zeitraeume = Array.Empty<Zeitraum>();
    [ObservableProperty] private IReadOnlyList<UstZeile> _ustZeilen = Array.Empty<UstZeile>();
    [ObservableProperty] private int _jahr;
    [ObservableProperty] private decimal _summeNetto;
    [ObservableProperty] private Zeitraum? _zeitraum;
    [ObservableProperty] private bool _istVersteuerung;
    [ObservableProperty] private decimal _summeUmsatzsteuer;

    [RelayCommand]
    private async Task RechnungsausgangsbuchExportierenAsync()
    {
        // Without a selected period both export commands end without doing anything.
        if (Zeitraum is null)
            return;
        await ExportierenAsync(() => _auswertung.RechnungsausgangsbuchAsync(Zeitraum.Von, Zeitraum.Bis), "CSV-Datei (*.csv)|*.csv");
    }

    [RelayCommand]
    private async Task DatevExportierenAsync()
    {
        if (Zeitraum is null)
            return;
        await ExportierenAsync(() => _auswertung.DatevBuchungsstapelAsync(Zeitraum.Von, Zeitraum.Bis), "DATEV-Buchungsstapel (*.csv)|*.csv");
    }

    /// <summary>
    /// Only a ValidierungsException is turned into a dialog; other exceptions leave the method. A
    /// null path ends the export without writing any file.
    /// </summary>
    private async Task ExportierenAsync(Func<Task<ExportDatei>> erzeugen, string filter)
    {
        ExportDatei datei;
        try
        {
            datei = await erzeugen();
        }
        catch (ValidierungsException f)
        {
            await _dialog.ValidierungsfehlerAsync(f.Fehler);
            return;
        }
        var pfad = _dialog.DateiSpeichernUnter(datei.Dateiname, filter);
        if (pfad is null)
            return;
        await File.WriteAllBytesAsync(pfad, datei.Inhalt);
        _dialog.Erfolg($"„{Path.GetFileName(pfad)}“ wurde gespeichert.");
    }

    /// <summary>
    /// While true, the change handlers for Jahr and Zeitraum start no loads, so setup does not
    /// trigger several overlapping loads before the single one at the end.
    /// </summary>
    private bool _laedt;

    public async Task BeimAnzeigenAsync()
    {
        _laedt = true;
        var heute = _zeit.GetLocalNow();
        Jahre = await _auswertung.JahreAsync();
        // Jahr is only defaulted to the current year when still 0, so a later showing keeps the
        // year chosen before.
        if (Jahr == 0)
            Jahr = heute.Year;
        ZeitraeumeBilden(heute.Month);
        _laedt = false;
        await AllesLadenAsync();
    }

    private void ZeitraeumeBilden(int? aktuellerMonat)
    {
        var liste = new List<Zeitraum>();
        for (var m = 1; m <= 12; m++)
        {
            var von = new DateOnly(Jahr, m, 1);
            // The end date is the day before the next month's start, e.g. February 2024 gives
            // 01.02.2024 to 29.02.2024.
            liste.Add(new Zeitraum($"{De.DateTimeFormat.GetMonthName(m)} {Jahr}", von, von.AddMonths(1).AddDays(-1)));
        }
        for (var q = 1; q <= 4; q++)
        {
            var von = new DateOnly(Jahr, (q - 1) * 3 + 1, 1);
            // Quarter q starts in month (q-1)*3+1, e.g. q = 2 gives 01.04. to 30.06.
            liste.Add(new Zeitraum($"{q}. Quartal {Jahr}", von, von.AddMonths(3).AddDays(-1)));
        }
        liste.Add(new Zeitraum($"Gesamtjahr {Jahr}", new DateOnly(Jahr, 1, 1), new DateOnly(Jahr, 12, 31)));
        Zeitraeume = liste;
        // The list holds months at indices 0–11, quarters at 12–15 and the whole year at 16. Month
        // 3 selects liste[2]; null selects the whole year.
        Zeitraum = aktuellerMonat is { } monat ? liste[monat - 1] : liste[^1];
    }

    private int _umsatzLauf;
    private int _steuerLauf;

    private async Task AllesLadenAsync()
    {
        // Each load takes a new run number; a result that arrives after a newer load started is
        // dropped, so a slow earlier year cannot overwrite the year now chosen.
        var lauf = ++_umsatzLauf;
        var umsaetze = await _auswertung.UmsatzJeKundeAsync(Jahr);
        if (lauf != _umsatzLauf)
            return;
        Kundenumsaetze = umsaetze;
        SummeNetto = Kundenumsaetze.Sum(k => k.Netto);
        await UmsatzsteuerLadenAsync();
    }

    private async Task UmsatzsteuerLadenAsync()
    {
        if (Zeitraum is null)
            return;
        var lauf = ++_steuerLauf;
        var zeilen = await _auswertung.UmsatzsteuerAsync(Zeitraum.Von, Zeitraum.Bis, IstVersteuerung);
        if (lauf != _steuerLauf)
            return;
        UstZeilen = zeilen;
        SummeUmsatzsteuer = UstZeilen.Sum(u => u.Steuer);
    }

    async partial void OnJahrChanged(int value)
    {
        if (_laedt)
            return;
        // Setting Zeitraum here can itself start a VAT load through OnZeitraumChanged. The VAT
        // load inside AllesLadenAsync takes a higher run number, so the earlier result is dropped.
        ZeitraeumeBilden(null);
        // The setter does not wait, so a quick second change can start a load that overlaps the
        // first; the run numbers keep the newer result, and an error reaches the global handler.
        await AllesLadenAsync();
    }

    async partial void OnZeitraumChanged(Zeitraum? value)
    {
        if (!_laedt)
            await UmsatzsteuerLadenAsync();
    }

    /// <summary>
    /// Revenue per customer does not depend on the taxation mode, so only the VAT lines are
    /// reloaded.
    /// </summary>
    async partial void OnIstVersteuerungChanged(bool value) => await UmsatzsteuerLadenAsync();
}
