namespace TorteTix.Domain.Nummernkreise;

/// <summary>
/// Die von der Anwendung verwalteten Nummernkreise.
/// </summary>
public enum NummernkreisTyp { Kunde = 1, Artikel = 2, Angebot = 3, Rechnung = 4, Rechnungskorrektur = 5 }
