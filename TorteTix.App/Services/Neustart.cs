using System.Diagnostics;

namespace TorteTix.App.Services;

/// <summary>Startet das Programm mit dem Argument <see cref="Argument"/> neu
/// und beendet die laufende Instanz.</summary>
public static class Neustart
{
    public const string Argument = "--neustart";

    public static void Ausfuehren()
    {
        var programm = Environment.ProcessPath;
        if (programm is not null)
        {
            // The argument lets the new instance know it was started as a restart.
            Process.Start(new ProcessStartInfo(programm, Argument) { UseShellExecute = false });
        }
        // Shuts down even when the process path is unknown, in which case no new instance is
        // started.
        System.Windows.Application.Current.Shutdown();
    }
}
