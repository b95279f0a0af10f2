/*
 * Holds one row of the document list and derives its display texts from the stored fields. Titel
 * falls back to the type's label plus " (Entwurf)" when no number is set. StatusText checks in a
 * fixed order: draft status, then cancellation, then offer status, then correction, then payment
 * state. It shows "Festgeschrieben" when no payment state is given or the state matches none of
 * the four listed cases.
 */
using TorteTix.Domain.Belege;
using TorteTix.Domain.Zahlungen;

namespace TorteTix.Application.Belege;

/// <summary>
/// Eintrag der Belegliste. Ein Beleg ohne <c>Nummer</c> ist ein Entwurf.
/// </summary>
public sealed record BelegListenEintrag(
    int Id,
    Belegart Art,
    Belegstatus Status,
    string? Nummer,
    DateOnly Datum,
    string Kunde,
    decimal Brutto,
    Angebotsstatus? Angebotsstatus,
    string? StorniertDurch,
    Zahlungsstand? Zahlung = null)
{
    /// <summary>Nummer bzw. „(Entwurf)"</summary>
    public string Titel => Nummer ?? Art.Bezeichnung() + " (Entwurf)";

    /// <summary>Kunde · Datum</summary>
    public string Untertitel => $"{Kunde} · {Datum:dd.MM.yyyy}";

    /// <summary>
    /// Anzeigestatus: Entwurf, Storniert, Angebotsstatus, Korrektur oder Zahlungsstand.
    /// </summary>
    public string StatusText => Status == Belegstatus.Entwurf
        ? "Entwurf"
        : StorniertDurch is not null
            ? "Storniert"
            : Art == Belegart.Angebot ? Angebotsstatus.GetValueOrDefault().Bezeichnung()
            : Art == Belegart.Rechnungskorrektur ? "Korrektur"
            : Zahlung?.Status switch
            {
                Zahlungsstatus.Bezahlt => "Bezahlt",
                Zahlungsstatus.Teilbezahlt => "Teilbezahlt",
                Zahlungsstatus.Ueberfaellig => "Überfällig",
                Zahlungsstatus.Offen => "Offen",
                _ => "Festgeschrieben"
            };

    /// <summary>
    /// The ":C" format takes the currency symbol and separators from the current thread culture, so
    /// the same amount can print differently on another machine.
    /// </summary>
    public override string ToString() => $"{Titel}, {Kunde}, {Brutto:C}, {StatusText}";
}
