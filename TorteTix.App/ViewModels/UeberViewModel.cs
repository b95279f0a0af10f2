using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorteTix.App.Services;
using TorteTix.App.Views;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace TorteTix.App.ViewModels;

/// <summary>
/// Die Angaben unter „Über …“: Version, Herausgeber, Updates und die
/// Lizenzen der Drittanbieter.
/// </summary>
public partial class UeberViewModel : ObservableObject
{
    public UeberViewModel(UpdateDienst updates)
    {
        Updates = updates;
        // Read once when constructed. Later changes to the file are not reflected in the list.
        Komponenten = LiesUebersicht(LizenzDatei);
    }

    /// <summary>Der Dienst, der nach Updates sucht.</summary>
    public UpdateDienst Updates { get; }

    public string UpdateServer => AppInfo.UpdateServer;

    [RelayCommand]
    private Task NachUpdatesSuchenAsync() => Updates.SuchenAsync();

    /// <summary>Fordert den Neustart an und schließt das Hauptfenster.</summary>
    [RelayCommand]
    private async Task JetztNeuStartenAsync()
    {
        // Without the main window there is nothing to close, so no restart is requested.
        if (System.Windows.Application.Current.MainWindow is not MainWindow fenster)
            return;

        // Set before closing, so the close sequence can already see the restart request.
        Updates.NeustartGewuenscht = true;

        // The window refused to close, so the request is withdrawn, otherwise a later ordinary
        // close would restart.
        if (!await fenster.SchliessenAsync())
            Updates.NeustartGewuenscht = false;
    }

    public string Version => "Version " + AppInfo.Version;

    public string Copyright => AppInfo.Copyright;

    public string HerausgeberName => AppInfo.Herausgeber.Name;

    public string VertretenDurch => "Vertreten durch " + AppInfo.Herausgeber.VertretenDurch;

    public string Anschrift => $"{AppInfo.Herausgeber.Strasse}, {AppInfo.Herausgeber.Ort}";

    public string EMail => AppInfo.Herausgeber.EMail;

    public string UstIdNr => "USt-IdNr.: " + AppInfo.Herausgeber.UstIdNr;

    /// <summary>Die Programmteile, die nicht aus eigener Feder stammen.</summary>
    public IReadOnlyList<Komponente> Komponenten { get; }

    /// <summary>Ob die Datei mit den Lizenztexten vorhanden ist.</summary>
    public bool LizenztexteVorhanden => File.Exists(LizenzDatei);

    /// <summary>Öffnet eine Mail an den Herausgeber.</summary>
    [RelayCommand]
    private void EMailSchreiben() => Oeffnen($"mailto:{EMail}?subject=TorteTix%20{AppInfo.Version}");

    [RelayCommand]
    private void LizenztexteOeffnen() => Oeffnen(LizenzDatei);

    private static void Oeffnen(string ziel)
    {
        try
        {
            // UseShellExecute makes Windows open mailto links and the text file with their
            // associated programs.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ziel)
            {
                UseShellExecute = true,
            });
        }
        catch (System.Exception ex)
        {
            // Failure is only logged. The user sees no message.
            Serilog.Log.Warning(ex, "Konnte {Ziel} nicht öffnen", ziel);
        }
    }

    /// <summary>
    /// Liest die Übersicht der Drittanbieter-Lizenzen zeilenweise; sie beginnt mit
    /// „[Übersicht]“, endet mit „[Ende Übersicht]“, Felder sind Tabulatoren.
    /// Ohne die Datei bleibt sie leer.
    /// </summary>
    public static IReadOnlyList<Komponente> LiesUebersicht(string datei)
    {
        const string Beginn = "[Übersicht]";
        const string Ende = "[Ende Übersicht]";

        if (!File.Exists(datei))
            return [];

        var komponenten = new List<Komponente>();
        var imTeil = false;

        foreach (var zeile in File.ReadLines(datei, System.Text.Encoding.UTF8))
        {
            // Lines before the start marker are skipped. Everything after the end marker is never
            // read.
            if (zeile == Beginn)
            {
                imTeil = true;
                continue;
            }

            if (zeile == Ende)
                break;

            if (!imTeil)
                continue;

            // Example: "Serilog\t4.0\tApache-2.0\t(c) Serilog" gives one component. Lines with
            // fewer than four fields are dropped, and any fields after the fourth are ignored.
            var felder = zeile.Split('\t');
            if (felder.Length >= 4)
                komponenten.Add(new Komponente(felder[0], felder[1], felder[2], felder[3]));
        }

        return komponenten;
    }

    /// <summary>Pfad der Datei mit den Drittanbieter-Lizenzen.</summary>
    public static string LizenzDatei { get; } =
        Path.Combine(AppContext.BaseDirectory, "Drittanbieter-Lizenzen.txt");
}

/// <summary>Eine Zeile der Lizenzübersicht.</summary>
public sealed record Komponente(string Name, string Version, string Lizenz, string Copyright)
{
    /// <summary>Name mit Version, sofern eine genannt ist.</summary>
    public string Titel => string.IsNullOrEmpty(Version) ? Name : Name + " " + Version;
}
