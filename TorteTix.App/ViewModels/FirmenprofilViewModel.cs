/*
 * Manages one editing session for the company profile, taken from FirmenprofilService and kept in
 * _bearbeitung. The session is loaded on first display and after each save, and its entity is
 * exposed as Profil. The accent colour and the logo are copied into that entity as they change.
 * The logo is read from a file, checked for size, and decoded before it is stored. Saving and
 * leaving the page both go through GespeichertAsync. Leaving with unsaved changes asks whether to
 * save, discard or cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.Application.Common;
using TorteTix.Application.Stammdaten;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels;

/// <summary>Sitzung für die Firmendaten (Bearbeitung mit Speicher-Rückfrage).</summary>
public partial class FirmenprofilViewModel : ObservableObject
{
    private readonly FirmenprofilService _service;
    private readonly IDialogService _dialog;
    /// <summary>
    /// Null before the first display and after changes were discarded, so the next
    /// BeimAnzeigenAsync opens a new session.
    /// </summary>
    private Bearbeitung<Firmenprofil>? _bearbeitung;

    [ObservableProperty] private Firmenprofil? profil;
    [ObservableProperty] private ImageSource? logoBild;
    [ObservableProperty] private bool hatLogo;
    [ObservableProperty] private string akzentfarbe;

    public FirmenprofilViewModel(FirmenprofilService service, IDialogService dialog)
    {
        _service = service;
        _dialog = dialog;
        // Gives the bound colour field a value before any profile is loaded.
        akzentfarbe = Firmenprofil.StandardAkzentfarbe;
        Farbvorschlaege = new[]
        {
            "#1D4ED8", "#0F766E", "#15803D", "#B45309", "#B91C1C", "#7E22CE", "#334155", "#000000"
        };
    }

    /// <summary>Vorgeschlagene Akzentfarben zur schnellen Auswahl.</summary>
    public IReadOnlyList<string> Farbvorschlaege { get; }

    partial void OnAkzentfarbeChanged(string value)
    {
        // Before a profile is loaded, a picked colour changes only this field and is not kept
        // anywhere else.
        if (Profil != null)
            Profil.Akzentfarbe = value.Trim();
    }

    [RelayCommand]
    private void FarbeWaehlen(string? farbe)
    {
        if (farbe != null) Akzentfarbe = farbe;
    }

    public async Task BeimAnzeigenAsync()
    {
        // Loads only when no session is open, so returning to the page keeps edits that have not
        // been saved.
        if (_bearbeitung == null)
            await NeuLadenAsync();
    }

    [RelayCommand]
    private Task SpeichernAsync() => GespeichertAsync();

    public async Task<bool> VerlassenErlaubtAsync()
    {
        // Runs before the change check, so the check sees its effect on any pending input.
        _dialog.EingabeUebernehmen();
        if (_bearbeitung == null || !_bearbeitung.HatAenderungen)
            return true;

        var antwort = await _dialog.SpeichernFragenAsync(
            "Das Firmenprofil wurde geändert, aber noch nicht gespeichert. Sollen die Änderungen gespeichert werden?");
        // A null answer means cancel: leaving is refused and the session stays open with its
        // edits.
        if (antwort == null)
            return false;
        if (antwort == true)
            return await GespeichertAsync();

        // Discarding disposes the session unsaved, and the next display reloads the stored
        // profile.
        await _bearbeitung.DisposeAsync();
        _bearbeitung = null;
        return true;
    }

    private async Task<bool> GespeichertAsync()
    {
        // With no session there is nothing to save, so this counts as success.
        if (_bearbeitung == null)
            return true;

        _dialog.EingabeUebernehmen();
        try
        {
            await _bearbeitung.SpeichernAsync();
        }
        catch (ValidierungsException ex)
        {
            // Only ValidierungsException is handled here, and the session keeps its edits; any
            // other exception propagates to the caller.
            await _dialog.ValidierungsfehlerAsync(ex.Fehler);
            return false;
        }

        _dialog.Erfolg("Das Firmenprofil wurde gespeichert.");
        // Reloading disposes the saved session and rebuilds Profil, the colour and the logo from a
        // new one.
        await NeuLadenAsync();
        return true;
    }

    [RelayCommand]
    private async Task LogoAuswaehlenAsync()
    {
        if (Profil == null) return;

        var pfad = _dialog.DateiOeffnen("Logo auswählen", "Bilder (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg");
        if (pfad == null)
            return;

        var bytes = await File.ReadAllBytesAsync(pfad);
        // The size is checked before decoding, so oversized files are rejected without being
        // decoded.
        if (bytes.Length > Firmenprofil.MaxLogoBytes)
        {
            await _dialog.ValidierungsfehlerAsync(
                ["Das Logo ist zu groß (maximal 2 MB). Bitte eine kleinere Datei wählen."]);
            return;
        }

        var bild = BildLaden(bytes);
        if (bild == null)
        {
            await _dialog.ValidierungsfehlerAsync(
                ["Die Datei konnte nicht als Bild gelesen werden."]);
            return;
        }

        // The original file bytes are stored, not the decoded bitmap, and they are only persisted
        // on the next save.
        Profil.Logo = bytes;
        LogoBild = bild;
        HatLogo = true;
    }

    [RelayCommand]
    private void LogoEntfernen()
    {
        if (Profil == null) return;

        // Only the profile in the session changes here; the stored logo remains until a save.
        Profil.Logo = null;
        LogoBild = null;
        HatLogo = false;
    }

    private async Task NeuLadenAsync()
    {
        // The previous session is disposed before a new one replaces it.
        if (_bearbeitung != null)
            await _bearbeitung.DisposeAsync();

        _bearbeitung = await _service.BearbeitenAsync();
        Profil = _bearbeitung.Entitaet;
        // This assignment fires OnAkzentfarbeChanged, which writes the trimmed value back into the
        // new profile.
        Akzentfarbe = Profil.Akzentfarbe;

        var logo = Profil.Logo;
        // A null, empty or undecodable logo gives no image, so HatLogo is false in all three
        // cases.
        LogoBild = logo != null && logo.Length > 0 ? BildLaden(logo) : null;
        HatLogo = LogoBild != null;
    }

    /// <summary>Lädt ein Bild aus den Byte-Daten.</summary>
    private static BitmapImage? BildLaden(byte[] bytes)
    {
        try
        {
            using var stream = new MemoryStream(bytes);
            var bild = new BitmapImage();
            bild.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image still works after the
            // using block disposes the stream. Freeze makes the bitmap read-only.
            bild.CacheOption = BitmapCacheOption.OnLoad;
            bild.StreamSource = stream;
            bild.EndInit();
            bild.Freeze();
            return bild;
        }
        catch (Exception ex) when (ex is NotSupportedException
            or FileFormatException or InvalidOperationException)
        {
            // Die Datei ist kein lesbares Bild — die Anzeige bleibt leer.
            return null;
        }
    }
}
