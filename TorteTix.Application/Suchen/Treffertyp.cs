using Microsoft.EntityFrameworkCore;

using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Application.Suchen;

/// <summary>
/// Kinds of quick-search hits: customers, articles, invoices and quotes; Leerergebnis marks the "no hits" entry.
/// </summary>
public enum Treffertyp { Kunde, Artikel, Rechnung, Angebot, Leerergebnis }
