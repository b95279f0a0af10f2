/*
 * Reads and edits the single company profile, always taking the row with the lowest Id. Reading is
 * untracked. Editing loads the row tracked, or starts a new profile if none exists, and wraps it
 * in a Bearbeitung. Its pre-save hook normalizes VAT ID, IBAN and BIC and returns no undo action.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Application.Common;
using TorteTix.Domain.Common;
using TorteTix.Domain.Stammdaten;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Stammdaten;

/// <summary>
/// Der eigene Absender. Es gibt genau eine Tabellenzeile; fehlt sie noch, wird beim
/// Bearbeiten ein neues Profil in einer <see cref="Bearbeitung{T}"/> angelegt.
/// </summary>
public sealed class FirmenprofilService
{
    private readonly IAppDbContextFactory _dbFactory;

    public FirmenprofilService(IAppDbContextFactory dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public async Task<Firmenprofil?> LadenAsync(CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateAsync(ct);
        // Ordering by Id picks the same row every time even if more than one row exists.
        return await db.Firmenprofile.AsNoTracking().OrderBy(f => f.Id).FirstOrDefaultAsync(ct);
    }

    public async Task<Bearbeitung<Firmenprofil>> BearbeitenAsync(CancellationToken ct = default)
    {
        // The context stays open because the returned Bearbeitung takes it over.
        var db = await _dbFactory.CreateAsync(ct);
        var profil = await db.Firmenprofile.OrderBy(f => f.Id).FirstOrDefaultAsync(ct) ?? new Firmenprofil();
        return new Bearbeitung<Firmenprofil>(
            db,
            profil,
            validieren: static p => p.Validieren(),
            vorDemSpeichern: (_, p, _) =>
            {
                p.UstIdNr = Normalisiert(p.UstIdNr);
                p.Iban = Normalisiert(p.Iban);
                p.Bic = Normalisiert(p.Bic);
                return Task.FromResult<Action?>(null);
            });
    }

    /// <summary>
    /// Blank or whitespace-only values become null; all other values pass through
    /// Pruefungen.Normalisieren.
    /// </summary>
    private static string? Normalisiert(string? wert) =>
        string.IsNullOrWhiteSpace(wert) ? null : Pruefungen.Normalisieren(wert);
}
