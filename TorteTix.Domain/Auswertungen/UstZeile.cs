/*
 * One VAT summary line per category, with net and tax amounts.
 */
namespace TorteTix.Domain.Auswertungen;

public sealed record UstZeile(
    UstKategorie Kategorie,
    string Kennzahl,
    string Bezeichnung,
    decimal Netto,
    decimal Steuer);
