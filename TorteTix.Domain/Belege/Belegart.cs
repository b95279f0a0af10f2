/*
 * Distinguishes quotes, invoices and invoice corrections as document kinds.
 */
namespace TorteTix.Domain.Belege;

public enum Belegart { Angebot, Rechnung, Rechnungskorrektur }
