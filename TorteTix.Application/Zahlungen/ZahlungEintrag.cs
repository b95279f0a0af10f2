using System;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.Application.Zahlungen
{
    /// <summary>Eine einzelne (Teil-)Zahlung zu Rechnungen/Gutschriften.</summary>
    public sealed record ZahlungEintrag(
        int Id,
        DateOnly Datum,
        decimal Betrag,
        Zahlungsart Art,
        string Notiz = "")
    {
        /// <summary>Anzeigetext für die Auflistung einer Zahlung.</summary>
        public string Text =>
            $"{Datum:dd.MM.yyyy} · {Art.Bezeichnung()}{(string.IsNullOrWhiteSpace(Notiz) ? "" : " · " + Notiz)}";
    }
}
