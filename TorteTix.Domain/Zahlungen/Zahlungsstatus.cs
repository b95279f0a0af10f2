/*
 * Payment state: open, partly paid, paid, overdue or cancelled.
 */
namespace TorteTix.Domain.Zahlungen;

public enum Zahlungsstatus { Offen, Teilbezahlt, Bezahlt, Ueberfaellig, Storniert }
