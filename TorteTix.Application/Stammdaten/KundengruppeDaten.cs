using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Stammdaten;

/// <summary>Anzeige einer Kundengruppe in Listen und Comboboxen.</summary>
public sealed record KundengruppeDaten(int Id, string Name, decimal Rabatt);
