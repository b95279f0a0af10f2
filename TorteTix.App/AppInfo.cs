using System.Reflection;

namespace TorteTix.App;

/// <summary>
/// Kennt alle Werte, die zur Laufzeit — etwa auf der Seite „Über" — genannt
/// werden. Die Versionsnummer folgt der installierten Fassung; Updateserver,
/// Urheberangaben und Herausgeberdaten sind fest eingetragen.
/// </summary>
public static class AppInfo
{
    /// <summary>Versionsnummer der laufenden Fassung.</summary>
    public static string Version { get; } = ReadVersion();

    /// <summary>Von wo die Aktualisierung ihre Dateien holt.</summary>
    public const string UpdateServer = "updates.dorridor.example";

    /// <summary>Adresse, unter der der Updateserver antwortet.</summary>
    public const string UpdateQuelle = $"https://{UpdateServer}/tortetix";

    /// <summary>Als Urheber der Software ausgewiesener Herausgeber.</summary>
    public static class Herausgeber
    {
        public const string Name = "Galderia Computer Solutions";
        public const string VertretenDurch = "M. Mustermann";
        public const string Strasse = "Musterstraße 1";
        public const string Ort = "12345 Musterstadt";
        public const string EMail = "info@dorridor.example";

        /// <summary>Umsatzsteuer-Identifikationsnummer.</summary>
        public const string UstIdNr = "DE000000000";
    }

    /// <summary>Erstes Jahr der Veröffentlichung.</summary>
    private const int ErstesJahr = 2026;

    /// <summary>
    /// Copyright-Zeile — das früheste Veröffentlichungsjahr
    /// und, sobald es überschritten ist, das laufende Jahr angehängt.
    /// </summary>
    public static string Copyright
    {
        get
        {
            var heute = DateTime.Today.Year;
            // Before the first release year has passed only that year is shown, e.g. 2026; from
            // 2027 on it becomes "2026–2027".
            var bereich = heute > ErstesJahr ? $"{ErstesJahr}–{heute}" : $"{ErstesJahr}";
            return "© " + bereich + " " + Herausgeber.Name;
        }
    }

    /// <summary>
    /// Nimmt die Version aus den Assembly-Metadaten. Ein mit <c>+</c> angehängter
    /// Zusatz gehört nicht zur angezeigten Versionsnummer.
    /// </summary>
    private static string ReadVersion()
    {
        // An assembly without an informational version reports "0.0.0" instead of failing.
        var kennung = typeof(AppInfo).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion
            ?? "0.0.0";

        // A version such as "1.4.2+abc123" is shown as "1.4.2"; without a '+' the whole value is
        // kept.
        var plusPos = kennung.IndexOf('+');
        return plusPos < 0 ? kennung : kennung[..plusPos];
    }
}
