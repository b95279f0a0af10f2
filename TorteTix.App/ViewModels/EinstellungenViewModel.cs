/*
 * Backs a settings page that loads number ranges, customer groups, e-mail sending settings with
 * text templates, and DATEV export settings from application services into bindable properties and
 * collections, and writes them back through relay commands. Every save command first calls
 * _dialog.EingabeUebernehmen before reading any bound value, then hands the data to the matching
 * service. A ValidierungsException is shown through ValidierungsfehlerAsync and ends the command.
 * Otherwise a success message appears, and every section except the text templates reloads from
 * its service. BeimAnzeigenAsync fills all sections; until it runs, the collections are empty and
 * the e-mail fields hold their initial defaults. A change of the appearance setting takes effect
 * immediately without a save command.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using TorteTix.App.Services;
using TorteTix.App.Views.Pages;
using TorteTix.Application.Abstractions;
using TorteTix.Application.Auswertungen;
using TorteTix.Application.Nummernkreise;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Versand;
using TorteTix.Domain.Auswertungen;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Common;
using TorteTix.Domain.Versand;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace TorteTix.App.ViewModels;

/// <summary>
/// ViewModel der Einstellungsseite mit den Bereichen Erscheinungsbild, Nummernkreise, Kundengruppen,
/// E-Mail-Versand, DATEV und Über. Jeder Bereich lädt seine Werte frisch und bestätigt erfolgreiches
/// Speichern per Rückmeldung; Validierungsfehler werden angezeigt.
/// </summary>
public partial class EinstellungenViewModel : ObservableObject
{
    /// <summary>
    /// Injected services, one per settings section, plus dialog feedback and navigation; all are
    /// assigned once in the constructor.
    /// </summary>
    private readonly ThemeService _themeService;
    private readonly NummernkreisService _nummernkreise;
    private readonly KundengruppenService _gruppen;
    private readonly VersandEinstellungenService _versandEinstellungen;
    private readonly VersandService _versand;
    private readonly AuswertungService _auswertung;
    private readonly IDialogService _dialog;
    private readonly Navigator _navigator;

    /// <summary>Die wählbaren Kontenrahmen für die DATEV-Schnittstelle.</summary>
    public IReadOnlyList<Auswahloption<Kontenrahmen>> KontenrahmenOptionen { get; } =
    [
        new(Kontenrahmen.Skr03, "SKR 03"),
        new(Kontenrahmen.Skr04, "SKR 04"),
    ];

    /// <summary>Die wählbaren Monate des Wirtschaftsjahres.</summary>
    public IReadOnlyList<Auswahloption<int>> Monate { get; } = Enumerable.Range(1, 12)
        .Select(m => new Auswahloption<int>(m, CultureInfo.GetCultureInfo("de-DE").DateTimeFormat.GetMonthName(m))).ToList();

    /// <summary>
    /// The editable DATEV settings object the page binds to; loading and a change of chart of
    /// accounts replace it as a whole instead of changing its fields.
    /// </summary>
    [ObservableProperty]
    private DatevEinstellungen _datev = new();

    /// <summary>
    /// Kept apart from Datev.Kontenrahmen so that picking a chart runs OnDatevKontenrahmenChanged;
    /// DatevLadenAsync realigns it with the loaded settings.
    /// </summary>
    [ObservableProperty]
    private Kontenrahmen _datevKontenrahmen;

    /// <summary>Übernimmt den Vorschlag des gewählten Rahmens und behält die übrigen Angaben bei.</summary>
    partial void OnDatevKontenrahmenChanged(Kontenrahmen value)
    {
        // After DatevLadenAsync sets this property to Datev.Kontenrahmen, the values are equal and
        // the method returns here, so freshly loaded settings are never overwritten by a proposal.
        if (Datev.Kontenrahmen == value) return;
        // Takes every other value from the chart's proposal, except the five user-entered fields
        // copied below, which keep what is on screen.
        var vorschlag = DatevEinstellungen.Vorschlag(value);
        vorschlag.Beraternummer = Datev.Beraternummer;
        vorschlag.Mandantennummer = Datev.Mandantennummer;
        vorschlag.WirtschaftsjahrBeginnMonat = Datev.WirtschaftsjahrBeginnMonat;
        vorschlag.Sachkontenlaenge = Datev.Sachkontenlaenge;
        vorschlag.Sammeldebitor = Datev.Sammeldebitor;
        // Assigning a new object raises a change notification for Datev, so bindings to its nested
        // fields read the new values.
        Datev = vorschlag;
    }

    /// <summary>Speichert die DATEV-Einstellungen und bestätigt den Erfolg.</summary>
    [RelayCommand]
    private async Task DatevSpeichernAsync()
    {
        // Runs before Datev is read, as in every save command of this class.
        _dialog.EingabeUebernehmen();
        try
        {
            await _auswertung.DatevEinstellungenSpeichernAsync(Datev);
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return;
        }

        _dialog.Erfolg("Die DATEV-Einstellungen wurden gespeichert.");
        // Reloads so the page shows the stored state, and DatevKontenrahmen matches it again.
        await DatevLadenAsync();
    }

    private async Task DatevLadenAsync()
    {
        Datev = await _auswertung.DatevEinstellungenLadenAsync();
        // Must follow the assignment of Datev; the change hook then sees equal charts and leaves
        // the loaded object alone.
        DatevKontenrahmen = Datev.Kontenrahmen;
    }

    /// <summary>Die wählbaren Verschlüsselungsarten für den Versand.</summary>
    public IReadOnlyList<Auswahloption<SmtpVerschluesselung>> Verschluesselungen { get; } =
    [
        new(SmtpVerschluesselung.Automatisch, "Automatisch (empfohlen)"),
        new(SmtpVerschluesselung.StartTls, "STARTTLS (meist Port 587)"),
        new(SmtpVerschluesselung.SslTls, "SSL/TLS (meist Port 465)"),
        new(SmtpVerschluesselung.Keine, "Keine (unsicher)"),
    ];

    [ObservableProperty]
    private string _smtpServer = string.Empty;

    /// <summary>
    /// 587 applies only until EmailLadenAsync overwrites it with the stored port.
    /// </summary>
    [ObservableProperty]
    private int _smtpPort = 587;

    [ObservableProperty]
    private SmtpVerschluesselung _verschluesselung;

    [ObservableProperty]
    private string _smtpBenutzer = string.Empty;

    /// <summary>
    /// An empty value means the stored password is kept; it is cleared after a successful save so
    /// it is not sent again.
    /// </summary>
    [ObservableProperty]
    private string _neuesPasswort = string.Empty;

    /// <summary>
    /// Display text only, derived from HatPasswort in EmailLadenAsync.
    /// </summary>
    [ObservableProperty]
    private string _passwortHinweis = string.Empty;

    [ObservableProperty]
    private string _absenderName = string.Empty;

    [ObservableProperty]
    private string _absenderEmail = string.Empty;

    [ObservableProperty]
    private bool _kopieAnMich = true;

    /// <summary>Die Textvorlagen je Belegart; sie werden einzeln gespeichert.</summary>
    public ObservableCollection<TextvorlageZeile> Textvorlagen { get; } = new();

    /// <summary>Hinweis auf die verfügbaren Platzhalter in der Anzeige.</summary>
    public string PlatzhalterHinweis { get; } =
        "Platzhalter: " + string.Join(", ", Platzhalter.Alle.Select(p => p.Token));

    /// <summary>Speichert die E-Mail-Einstellungen; ein neues Passwort wird nur übernommen, wenn es gesetzt wurde.</summary>
    [RelayCommand]
    private async Task EmailSpeichernAsync()
    {
        _dialog.EingabeUebernehmen();
        // The helper has already shown any validation errors, so a false result just ends the
        // command without a success message.
        if (!await EmailEinstellungenSichernAsync()) return;
        _dialog.Erfolg("Die E-Mail-Einstellungen wurden gespeichert.");
    }

    /// <summary>Speichert zuerst die E-Mail-Einstellungen und sendet dann eine Testnachricht.</summary>
    [RelayCommand]
    private async Task TestmailSendenAsync()
    {
        _dialog.EingabeUebernehmen();
        // Saving first makes the test use the settings on screen; if saving fails validation,
        // nothing is sent. Only ValidierungsException is caught below, so any other exception
        // leaves the command.
        if (!await EmailEinstellungenSichernAsync()) return;
        try
        {
            await _versand.TestmailSendenAsync();
            // AbsenderEmail holds the reloaded stored sender address at this point.
            _dialog.Erfolg($"Testnachricht an {AbsenderEmail} gesendet – bitte im Posteingang prüfen.");
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
        }
    }

    /// <summary>Speichert die Textvorlagen und bestätigt den Erfolg.</summary>
    [RelayCommand]
    private async Task VorlagenSpeichernAsync()
    {
        _dialog.EingabeUebernehmen();
        try
        {
            // Each row becomes a TextvorlageDaten with its Belegart, subject and text; unlike the
            // other sections there is no reload afterwards, so the rows stay as edited.
            await _versandEinstellungen.VorlagenSpeichernAsync(
                Textvorlagen.Select(v => new TextvorlageDaten(v.Belegart, v.Betreff, v.Text)));
            _dialog.Erfolg("Die Textvorlagen wurden gespeichert.");
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
        }
    }

    /// <summary>Sichert die E-Mail-Einstellungen; gibt bei Validierungsfehlern mit Rückmeldung false zurück.</summary>
    private async Task<bool> EmailEinstellungenSichernAsync()
    {
        try
        {
            // NeuesPasswort is passed as null when empty, so the service only receives a password
            // when one was typed in.
            await _versandEinstellungen.SpeichernAsync(
                new EmailEinstellungenDaten(SmtpServer, SmtpPort, Verschluesselung,
                    SmtpBenutzer, AbsenderName, AbsenderEmail, KopieAnMich, false),
                string.IsNullOrEmpty(NeuesPasswort) ? null : NeuesPasswort);
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return false;
        }

        // Runs only after a successful save, so a rejected password stays in the field for
        // correction.
        NeuesPasswort = string.Empty;
        // The reload also rebuilds the template rows, which discards unsaved template edits.
        await EmailLadenAsync();
        return true;
    }

    private async Task EmailLadenAsync()
    {
        var einstellungen = await _versandEinstellungen.LadenAsync();
        SmtpServer = einstellungen.SmtpServer;
        SmtpPort = einstellungen.Port;
        Verschluesselung = einstellungen.Verschluesselung;
        SmtpBenutzer = einstellungen.Benutzer;
        AbsenderName = einstellungen.AbsenderName;
        AbsenderEmail = einstellungen.AbsenderEmail;
        KopieAnMich = einstellungen.KopieAnMich;
        PasswortHinweis = einstellungen.HatPasswort
            ? "Ein Passwort ist gespeichert (verschlüsselt). Leer lassen, um es zu behalten."
            : "Noch kein Passwort gespeichert.";

        // Rebuilt from scratch, so rows present before loading are dropped and replaced by new
        // objects.
        Textvorlagen.Clear();
        foreach (var vorlage in await _versandEinstellungen.VorlagenLadenAsync())
        {
            Textvorlagen.Add(new TextvorlageZeile(vorlage.Belegart)
            {
                Betreff = vorlage.Betreff, Text = vorlage.Text,
            });
        }
    }

    /// <summary>
    /// Selected appearance; every change goes straight to the ThemeService through
    /// OnDarstellungChanged.
    /// </summary>
    [ObservableProperty]
    private Darstellung _darstellung;

    /// <summary>Der Datenordner der Anwendung.</summary>
    public string Datenordner { get; }

    /// <summary>Der Diensthelfer für die Prüfung nach Aktualisierungen.</summary>
    public UpdateDienst Updates { get; }

    /// <summary>Die aktuelle Versionsnummer.</summary>
    public string Version => AppInfo.Version;

    /// <summary>Übernimmt die Darstellung sofort und merkt sie sich.</summary>
    partial void OnDarstellungChanged(Darstellung value)
    {
        // persist: true stores the choice as well as applying it.
        _themeService.Apply(value, persist: true);
    }

    public EinstellungenViewModel(ThemeService themeService, IAppPaths paths, NummernkreisService nummernkreise,
        KundengruppenService gruppen, VersandEinstellungenService versandEinstellungen, VersandService versand,
        AuswertungService auswertung, IDialogService dialog, Navigator navigator, UpdateDienst updates)
    {
        Updates = updates;
        _themeService = themeService;
        _navigator = navigator;
        _nummernkreise = nummernkreise;
        _gruppen = gruppen;
        _versandEinstellungen = versandEinstellungen;
        _versand = versand;
        _auswertung = auswertung;
        _dialog = dialog;
        Datenordner = paths.DataDirectory;
        // Goes through the generated setter, so the hook runs and re-applies and persists the
        // current theme, but only when Aktuell differs from the default value of Darstellung.
        Darstellung = themeService.Aktuell;
    }

    /// <summary>Die Nummernkreise, wie sie gepflegt und gespeichert werden.</summary>
    public ObservableCollection<NummernkreisZeile> Nummernkreise { get; } = new();

    /// <summary>Die Kundengruppen, wie sie gepflegt und gespeichert werden.</summary>
    public ObservableCollection<KundengruppeZeile> Kundengruppen { get; } = new();

    /// <summary>Lädt beim Betreten der Seite alle Bereiche frisch.</summary>
    public async Task BeimAnzeigenAsync()
    {
        // Sections load one after another; an exception in one stops the sections after it from
        // loading.
        await NummernkreiseLadenAsync();
        await GruppenLadenAsync();
        await EmailLadenAsync();
        await DatevLadenAsync();
    }

    /// <summary>Speichert die Nummernkreismuster und Zähler und bestätigt den Erfolg.</summary>
    [RelayCommand]
    private async Task NummernkreiseSpeichernAsync()
    {
        _dialog.EingabeUebernehmen();
        try
        {
            // The list is materialised before the call, so the service gets a snapshot of the rows
            // as they are now.
            await _nummernkreise.SpeichernAsync(Nummernkreise
                .Select(z => new NummernkreisEinstellung(z.Typ, z.Muster, z.NaechsteNummer, z.JaehrlichZuruecksetzen))
                .ToList());
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return;
        }

        _dialog.Erfolg("Die Nummernkreise wurden gespeichert.");
        await NummernkreiseLadenAsync();
    }

    /// <summary>Fügt eine neue, noch nicht gespeicherte Gruppe hinzu.</summary>
    [RelayCommand]
    private void GruppeHinzufuegen() => Kundengruppen.Add(new KundengruppeZeile());

    /// <summary>Entfernt eine Gruppenzeile aus der Anzeige.</summary>
    [RelayCommand]
    private void GruppeEntfernen(KundengruppeZeile zeile)
    {
        // Guards against a null command parameter; removal only affects the display until
        // GruppenSpeichernAsync runs.
        if (zeile is not null)
            Kundengruppen.Remove(zeile);
    }

    /// <summary>Speichert die Kundengruppen und bestätigt den Erfolg.</summary>
    [RelayCommand]
    private async Task GruppenSpeichernAsync()
    {
        _dialog.EingabeUebernehmen();
        try
        {
            // Passes the full current list, including rows added by GruppeHinzufuegen with their
            // unset Id and leaving out rows removed by GruppeEntfernen.
            await _gruppen.SpeichernAsync(Kundengruppen.Select(z => new KundengruppeDaten(z.Id, z.Name, z.Rabatt)).ToList());
        }
        catch (ValidierungsException ex)
        {
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return;
        }

        _dialog.Erfolg("Die Kundengruppen wurden gespeichert.");
        // Reloading replaces the rows with the stored groups, including the Id values now held by
        // the service.
        await GruppenLadenAsync();
    }

    /// <summary>Öffnet den Bereich „Über".</summary>
    [RelayCommand]
    private void UeberAnzeigen() => _navigator.Gehe<UeberPage>();

    /// <summary>Öffnet den Datenordner im Windows-Explorer.</summary>
    [RelayCommand]
    private void DatenordnerOeffnen() =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", $@"""{Datenordner}""") { UseShellExecute = true });

    /// <summary>
    /// Each row gets the NummernkreisService itself in addition to its type and label; the editable
    /// values are set through the initializer.
    /// </summary>
    private async Task NummernkreiseLadenAsync()
    {
        Nummernkreise.Clear();
        foreach (var nummernkreis in await _nummernkreise.LadenAsync())
        {
            Nummernkreise.Add(new NummernkreisZeile(_nummernkreise, nummernkreis.Typ, nummernkreis.Bezeichnung)
            {
                Muster = nummernkreis.Muster,
                NaechsteNummer = nummernkreis.NaechsteNummer,
                JaehrlichZuruecksetzen = nummernkreis.JaehrlichZuruecksetzen,
            });
        }
    }

    /// <summary>
    /// Clears the collection and refills it with one row per stored group, copying its Id, name and
    /// discount.
    /// </summary>
    private async Task GruppenLadenAsync()
    {
        Kundengruppen.Clear();
        foreach (var gruppe in await _gruppen.LadenAsync())
        {
            Kundengruppen.Add(new KundengruppeZeile { Id = gruppe.Id, Name = gruppe.Name, Rabatt = gruppe.Rabatt });
        }
    }
}
