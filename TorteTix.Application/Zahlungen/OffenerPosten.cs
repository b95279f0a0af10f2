using System;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.Application.Zahlungen
{
    /// <summary>
    /// Eintrag der Offene-Posten-Liste: eine Rechnung mit ihrem aktuellen Zahlungsstand.
    /// </summary>
    public sealed record OffenerPosten(
        int BelegId,
        string Nummer,
        int KundeId,
        string Kunde,
        DateOnly Datum,
        DateOnly? Faellig,
        Zahlungsstand Stand)
    {
        /// <summary>Bruttobetrag der Rechnung.</summary>
        public decimal Brutto => Stand.Betrag;

        /// <summary>Bereits als bezahlt erfasst.</summary>
        public decimal Bezahlt => Stand.Bezahlt;

        /// <summary>Noch offen.</summary>
        public decimal Offen => Stand.Offen;

        /// <summary>Status als Text.</summary>
        public string StatusText => Stand.StatusText;

        /// <summary>Kurzform des Status für die Liste.</summary>
        public string StatusKurz => Stand.Status == Zahlungsstatus.Ueberfaellig ? "Überfällig" : Stand.StatusText;

        /// <summary>Anzeigetext.</summary>
        public string Beschreibung => $"{Nummer}, {Kunde}, offen {Offen:C}, {StatusText}";

        /// <summary>
        /// Lists and combo boxes that show the record without a display member use ToString, so
        /// they get the description text instead of the generated record dump, e.g. "R-1001, Kunde,
        /// offen 50,00 €, Status".
        /// </summary>
        public override string ToString() => Beschreibung;
    }
}
