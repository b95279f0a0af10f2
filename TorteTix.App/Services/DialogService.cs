/*
 * Builds WPF-UI content dialogs from a shared template and shows them through the injected
 * IContentDialogService. Confirmations and the unsaved-changes question turn the pressed button
 * into bool or bool?, while success messages go to the snackbar instead of a dialog. File choosing
 * uses the Win32 dialogs owned by the application's main window. Files to display are written to a
 * fresh temp folder and opened via the shell. EingabeUebernehmen pushes pending text of the
 * focused field into its binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Wpf.Ui;
using Wpf.Ui.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;

namespace TorteTix.App.Services;

/// <summary>
/// Meldungen, Fragen und Dateidialoge. Bestätigungen unterscheiden sicher
/// und riskant; Erfolgsmeldungen gehen an die Status-/Toast-Zone.
/// </summary>
public sealed class DialogService : IDialogService
{
    private readonly ISnackbarService _snackbar;
    private readonly IContentDialogService _dialoge;

    public DialogService(ISnackbarService snackbar, IContentDialogService dialoge)
    {
        _snackbar = snackbar;
        _dialoge = dialoge;
    }

    /// <summary>Grundgerüst eines Dialogs; Standardknopf ist der bestätigende.</summary>
    private static ContentDialog Neu(string titel, object inhalt) =>
        new()
        {
            Title = titel,
            Content = inhalt,
            DefaultButton = ContentDialogButton.Primary,
        };

    public async Task<bool> BestaetigenAsync(string titel, string text, string bestaetigenText, bool gefaehrlich = false)
    {
        // MaxWidth with wrapping keeps long texts from stretching the dialog sideways.
        var meldung = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };
        var dialog = Neu(titel, meldung);
        dialog.PrimaryButtonText = bestaetigenText;
        dialog.PrimaryButtonAppearance = gefaehrlich
            ? ControlAppearance.Danger
            : ControlAppearance.Primary;
        dialog.CloseButtonText = "Abbrechen";
        // For risky actions the default moves from the Primary set in Neu to Close, so pressing
        // Enter cancels instead of confirming.
        if (gefaehrlich)
        {
            dialog.DefaultButton = ContentDialogButton.Close;
        }
        // Only the primary button yields true; Abbrechen or any other result counts as false.
        return await _dialoge.ShowAsync(dialog, CancellationToken.None) == ContentDialogResult.Primary;
    }

    public async Task ValidierungsfehlerAsync(IEnumerable<string> fehler)
    {
        var liste = new StackPanel { MaxWidth = 460 };
        liste.Children.Add(new TextBlock { Text = "Bitte prüfen Sie folgende Angaben:", Margin = new Thickness(0, 0, 0, 8) });
        // One bulleted line per entry in the given order; an empty sequence leaves only the
        // heading.
        foreach (var punkt in fehler)
        {
            liste.Children.Add(new TextBlock { Text = "•  " + punkt, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });
        }
        var dialog = Neu("Angaben unvollständig", liste);
        dialog.CloseButtonText = "OK";
        // The dialog has only a close button, so it is made the default and Enter dismisses it.
        dialog.DefaultButton = ContentDialogButton.Close;
        await _dialoge.ShowAsync(dialog, CancellationToken.None);
    }

    public async Task<bool?> SpeichernFragenAsync(string text)
    {
        var meldung = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 420 };
        var dialog = Neu("Ungespeicherte Änderungen", meldung);
        dialog.PrimaryButtonText = "Speichern";
        dialog.PrimaryButtonAppearance = ControlAppearance.Primary;
        dialog.SecondaryButtonText = "Nicht speichern";
        dialog.CloseButtonText = "Abbrechen";
        // Primary means save (true), Secondary means discard (false), and Abbrechen or any other
        // result gives null, meaning the user stays.
        return await _dialoge.ShowAsync(dialog, CancellationToken.None) switch
        {
            ContentDialogResult.Primary => true,
            ContentDialogResult.Secondary => false,
            _ => null,
        };
    }

    /// <summary>
    /// The title is always "Gespeichert", whatever the text; the snackbar shows it for three
    /// seconds.
    /// </summary>
    public void Erfolg(string text) =>
        _snackbar.Show(
            "Gespeichert",
            text,
            ControlAppearance.Success,
            new SymbolIcon { Symbol = SymbolRegular.CheckmarkCircle24 },
            TimeSpan.FromSeconds(3));

    /// <summary>Win-32-Dateidialoge mit dem Hauptfenster als Besitzer.</summary>
    public string? DateiOeffnen(string titel, string filter)
    {
        // CheckFileExists makes the dialog accept only existing files; a cancelled dialog returns
        // null.
        var dialog = new OpenFileDialog { Title = titel, Filter = filter, CheckFileExists = true };
        return dialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true ? dialog.FileName : null;
    }

    public string? DateiSpeichernUnter(string vorschlag, string filter)
    {
        // OverwritePrompt makes the dialog ask before an existing file is chosen, so a returned
        // path may point to a file the caller will overwrite.
        var dialog = new SaveFileDialog { FileName = vorschlag, Filter = filter, OverwritePrompt = true };
        return dialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true ? dialog.FileName : null;
    }

    /// <summary>Schreibt die Datei in ein eigenes temporäres Verzeichnis und
    /// öffnet sie mit der zugeordneten Anwendung.</summary>
    public void DateiAnzeigen(string dateiname, byte[] inhalt)
    {
        // Each call gets its own folder under the temp path, named after the first 8 hex digits of
        // a new GUID, so showing the same file name twice does not write over a copy that is still
        // open.
        var ordner = Path.Combine(Path.GetTempPath(), "TorteTix", Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(ordner);
        var pfad = Path.Combine(ordner, dateiname);
        File.WriteAllBytes(pfad, inhalt);
        // UseShellExecute is needed so Windows opens the file with its associated application
        // rather than trying to start it as a program.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pfad) { UseShellExecute = true });
    }

    /// <summary>Die noch nicht verlassene Eingabe des fokussierten Feldes
    /// (Textfeld oder editierbare Auswahlliste) in die Bindung übernehmen.</summary>
    public void EingabeUebernehmen()
    {
        // UpdateSource writes the current text into the source immediately, even if the binding
        // would otherwise wait for focus loss; without a binding nothing happens.
        if (Keyboard.FocusedElement is TextBox tb)
        {
            tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }
        else if (Keyboard.FocusedElement is ComboBox { IsEditable: true } cb)
        {
            // Only editable ComboBoxes are handled; any other focused element is left alone.
            cb.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
        }
    }
}
