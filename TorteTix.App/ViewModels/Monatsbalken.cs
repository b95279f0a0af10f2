using System.Globalization;

namespace TorteTix.App.ViewModels;

/// <summary>Ein Monat im Umsatzdiagramm. Die Höhe ist schon ausgerechnet, damit das Fenster keine eigenen Umrechnungen braucht.</summary>
public sealed record Monatsbalken(string Monat, decimal Netto, double Hoehe, bool IstAktuell, string Tooltip)
{
    /// <summary>Der Betrag unter dem Balken — nur beim laufenden Monat und nur, wenn er nicht null ist.</summary>
    public string? Beschriftung => IstAktuell && Netto != 0m ? Netto.ToString("C0", CultureInfo.GetCultureInfo("de-DE")) : null;
}
