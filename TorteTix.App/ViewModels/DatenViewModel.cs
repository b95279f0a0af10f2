/*
 * Backs up, restores and audits the application's data for one tab. Showing the tab reloads the
 * backup list and the log. Backup commands raise a busy flag, await the backup service and re-read
 * the list. Restore commands ask for confirmation, schedule the restore and then restart the
 * program. Every change to the search text starts a new log load, and a shared counter discards
 * results that arrive out of order.
 */
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Protokoll;
using TorteTix.App.Services;
using TorteTix.Domain.Common;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Tab „Daten“ (Datensicherung, Transparenzprotokoll).
///
/// Enthält Sicherung inzwischen mit Wiederherstellung und das Protokoll (Filter, Liste,
/// Integritätsprüfung) in einem gemeinsamen Tab – beides geht um die Daten, nur die
/// Blickrichtung ist eine andere.
/// </summary>
public partial class DatenViewModel : ObservableObject
{
    private readonly IDatensicherung _sicherung;
    private readonly ProtokollService _protokollService;
    private readonly IAppPaths _pfade;
    private readonly IDialogService _dialog;

    public DatenViewModel(IDatensicherung sicherung, ProtokollService protokoll,
        IAppPaths pfade, IDialogService dialog)
    {
        _sicherung = sicherung;
        _protokollService = protokoll;
        _pfade = pfade;
        _dialog = dialog;
    }

    // ------------------------------------------------------------------
    // Sicherung / Wiederherstellung
    // ------------------------------------------------------------------

    [ObservableProperty]
    private IReadOnlyList<SicherungInfo> sicherungen = [];

    /// <summary>
    /// True only while SichernAsync runs; the finally block resets it even when the backup throws.
    /// </summary>
    [ObservableProperty]
    private bool sicherungLaeuft;

    /// <summary>
    /// Meant to run when the tab is shown: the backup list is read synchronously, then the log load
    /// goes through the same stale-result check as a search.
    /// </summary>
    public async Task BeimAnzeigenAsync()
    {
        Sicherungen = _sicherung.Auflisten();
        await ProtokollLadenAsync();
    }

    /// <summary>
    /// A null target lets the backup service choose the location; the success message then leaves
    /// out the path.
    /// </summary>
    [RelayCommand]
    private async Task JetztSichernAsync() => await SichernAsync(null);

    [RelayCommand]
    private async Task SichernUnterAsync()
    {
        // Suggested name carries only the date, e.g. TorteTix_Sicherung_2024-03-05.db; a second
        // backup on the same day gets the same proposal.
        var dateiname = $"TorteTix_Sicherung_{DateTime.Now:yyyy-MM-dd}.db";

        var ziel = _dialog.DateiSpeichernUnter(dateiname,
            "TorteTix-Datensicherung (*.db)|*.db");

        // A cancelled dialog yields null; passing that on would silently turn this into a
        // default-location backup.
        if (ziel == null) return;
        await SichernAsync(ziel);
    }

    private async Task SichernAsync(string? ziel)
    {
        SicherungLaeuft = true;
        try
        {
            // Only ValidierungsException is caught and shown; any other exception escapes after
            // the finally block has cleared the busy flag.
            var info = await _sicherung.SichernAsync(Sicherungsanlass.Manuell, ziel);
            // The list is re-read so the new backup appears without reopening the tab.
            Sicherungen = _sicherung.Auflisten();
            _dialog.Erfolg(ziel == null
                ? "Die Datensicherung wurde erstellt und geprüft."
                : $"Die Datensicherung wurde unter „{info.Pfad}“ gespeichert.");
        }
        catch (ValidierungsException v)
        {
            await _dialog.ValidierungsfehlerAsync(v.Fehler);
        }
        finally
        {
            SicherungLaeuft = false;
        }
    }

    [RelayCommand]
    private async Task WiederherstellenAsync(SicherungInfo? info)
    {
        // A null command parameter makes the command do nothing.
        if (info is null) return;
        await WiederherstellenAusDateiAsync(info.Pfad, info.Text);
    }

    [RelayCommand]
    private async Task AndereSicherungWiederherstellenAsync()
    {
        var datei = _dialog.DateiOeffnen(filter: "TorteTix-Datensicherung (*.db)|*.db",
            titel: "Datensicherung auswählen");
        if (datei == null) return;

        // With no stored description for an external file, its file name serves as the label in
        // the confirmation text.
        await WiederherstellenAusDateiAsync(datei, Path.GetFileName(datei));
    }

    private async Task WiederherstellenAusDateiAsync(string datei, string bezeichnung)
    {
        var bestaetigt = await _dialog.BestaetigenAsync("Sicherung wiederherstellen",
            $"Der aktuelle Datenbestand wird durch die Sicherung „{bezeichnung}“ ersetzt. "
            + "Alles, was danach erfasst wurde, geht verloren – der jetzige Stand wird "
            + "vorher aber noch automatisch gesichert. TorteTix startet dazu neu.",
            "Wiederherstellen", gefaehrlich: true);
        // Declining leaves the current data untouched.
        if (!bestaetigt) return;

        try
        {
            // This only schedules the restore; on a validation error the method returns before the
            // restart, so the program keeps running with its current data.
            await _sicherung.WiederherstellungVormerkenAsync(datei);
        }
        catch (ValidierungsException v)
        {
            await _dialog.ValidierungsfehlerAsync(v.Fehler);
            return;
        }

        // Reached only after the restore was scheduled without a validation error.
        Neustart.Ausfuehren();
    }

    [RelayCommand]
    private void OrdnerOeffnen()
    {
        // The directory is quoted so a path containing spaces reaches explorer.exe as one
        // argument.
        Process.Start(new ProcessStartInfo("explorer.exe",
            $"\"{_pfade.BackupDirectory}\"") { UseShellExecute = true });
    }

    // ------------------------------------------------------------------
    // Integritätsprüfung
    // ------------------------------------------------------------------

    [ObservableProperty]
    private Integritaetsbericht? bericht;

    [ObservableProperty]
    private bool pruefungLaeuft;

    [RelayCommand]
    private async Task PruefenAsync()
    {
        PruefungLaeuft = true;
        try
        {
            // Bericht is replaced only on success; if the check throws, the previous report stays
            // and the flag is still reset.
            Bericht = await _protokollService.PruefenAsync();
        }
        finally
        {
            PruefungLaeuft = false;
        }
    }

    // ------------------------------------------------------------------
    // Protokoll
    // ------------------------------------------------------------------

    [ObservableProperty]
    private IReadOnlyList<ProtokollZeile> protokoll = [];

    [ObservableProperty]
    private string? protokollSuche;

    /// <summary>
    /// Incremented by every log load; only the load holding the latest value may publish its
    /// result.
    /// </summary>
    private int _suchlauf;

    /// <summary>
    /// The load is started without awaiting, so typing never blocks the setter.
    /// </summary>
    partial void OnProtokollSucheChanged(string? value) => _ = ProtokollLadenAsync();

    private async Task ProtokollLadenAsync()
    {
        // Verspätete Antwort einer älteren Suche darf nicht eine neuere überschreiben.
        var lauf = ++_suchlauf;
        // At most 500 rows are requested.
        var liste = await _protokollService.LadenAsync(ProtokollSuche, 500);
        // Example: typing "a" starts run 1 and then "ab" starts run 2; if run 1 finishes last, 1 ≠
        // 2 and its list is dropped.
        if (lauf == _suchlauf) Protokoll = liste;
    }
}
