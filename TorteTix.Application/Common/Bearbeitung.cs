using System.Text.Json;
using System.Text.Json.Serialization;
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Common;
using TorteTix.Domain.Nummernkreise;
using Microsoft.EntityFrameworkCore;

namespace TorteTix.Application.Common;

/// <summary>
/// Bearbeitung eines Entwurfs.
///
/// Ein neuer Entwurf wird erst beim ersten Speichern dem Kontext hinzugefügt.
/// </summary>
public sealed class Bearbeitung<T> : IAsyncDisposable where T : Entity
{
    /// <summary>
    /// IgnoreCycles lets an entity with back-references be serialized for the change check instead
    /// of throwing on a reference loop.
    /// </summary>
    private static readonly JsonSerializerOptions FingerabdruckOptionen = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles
    };

    private readonly IAppDbContext _db;
    private readonly Func<T, IReadOnlyList<string>> _validieren;
    private readonly VorDemSpeichern<T>? _vorDemSpeichern;
    private string _fingerabdruck;

    internal Bearbeitung(
        IAppDbContext db,
        T entitaet,
        Func<T, IReadOnlyList<string>> validieren,
        VorDemSpeichern<T>? vorDemSpeichern = null)
    {
        _db = db;
        Entitaet = entitaet;
        _validieren = validieren;
        _vorDemSpeichern = vorDemSpeichern;
        // The snapshot taken here is the baseline for HatAenderungen until a save commits.
        _fingerabdruck = Fingerabdruck();
    }

    public T Entitaet { get; }

    /// <summary>Noch nicht gespeichert.</summary>
    public bool IstNeu => Entitaet.Id == 0;

    /// <summary>Gibt es ungesicherte Änderungen?</summary>
    public bool HatAenderungen => Fingerabdruck() != _fingerabdruck;

    /// <summary>
    /// Ist die Sitzung verbraucht: Ein Speichervorgang gelang, der Vorgang
    /// scheiterte danach. Die Bearbeitung muss neu geladen werden.
    /// </summary>
    public bool MussNeuGeladenWerden { get; private set; }

    /// <summary>
    /// Prüft den Entwurf und speichert ihn in einer Transaktion. Scheitert ein
    /// Schritt, werden die hinterlegten Rückgängig-Aktionen ausgeführt und
    /// geänderte Nummernkreise zurückgesetzt.
    /// </summary>
    public async Task SpeichernAsync(CancellationToken cancellationToken = default)
    {
        // Validation runs before any transaction is opened, so a rejected draft touches neither
        // the database nor the number sequences.
        ValidierungsException.WennFehler(_validieren(Entitaet));
        await InTransaktionAsync(SpeichernSchrittAsync, cancellationToken);
    }

    internal async Task SpeichernSchrittAsync(
        IAppDbContext db, T entitaet, Action<Action> rueckgaengig, CancellationToken ct)
    {
        // A non-null result from the pre-save hook is registered as an undo step and runs only if
        // a later step fails.
        if (_vorDemSpeichern is not null && await _vorDemSpeichern(db, entitaet, ct) is { } z)
        {
            rueckgaengig(z);
        }
        // A new entity is added on the first save only; once it has an id, the tracked instance is
        // saved as is.
        if (IstNeu)
        {
            db.ChangeTracker.Context.Add(entitaet);
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Führt einen Speichervorgang in einer Transaktion aus.
    /// </summary>
    internal async Task InTransaktionAsync(TransaktionsArbeit<T> arbeit, CancellationToken ct)
    {
        var gespeichert = false;
        var aufraeumen = new List<Action>();
        var kontext = _db.ChangeTracker.Context;
        // The handler is detached in finally, so it counts only saves made during this
        // transaction.
        kontext.SavedChanges += Gezaehlt;
        try
        {
            await using var transaktion = await _db.Database.BeginTransactionAsync(ct);
            // Undo steps are collected in registration order and run in the same order on failure.
            await arbeit(_db, Entitaet, aufraeumen.Add, ct);
            await transaktion.CommitAsync(ct);
        }
        catch
        {
            foreach (var z in aufraeumen)
            {
                z();
            }
            // Nummernkreise sind gemeinsamer Zustand: geänderte Stände werden
            // zurückgesetzt, damit keine Nummer aus einem nicht festgeschriebenen
            // Stand vergeben wird
            foreach (var nk in _db.ChangeTracker.Entries<Nummernkreis>()
                         .Where(e => e.State == EntityState.Modified))
            {
                // Restoring the original values and marking the entry Unchanged keeps a later
                // SaveChanges from writing the discarded state.
                nk.CurrentValues.SetValues(nk.OriginalValues);
                nk.State = EntityState.Unchanged;
            }
            // Wurde vor dem Scheitern bereits gespeichert, ist die Sitzung
            // verbraucht und muss neu geladen werden
            if (gespeichert)
            {
                // SaveChanges already changed tracked state such as keys, so the session no longer
                // matches the database after the rollback.
                MussNeuGeladenWerden = true;
            }
            throw;
        }
        finally
        {
            kontext.SavedChanges -= Gezaehlt;
        }
        // The baseline is refreshed only after a successful commit, so after a failure
        // HatAenderungen still reports the edits.
        _fingerabdruck = Fingerabdruck();

        // Merkt, ob ein Speichervorgang stattgefunden hat
        void Gezaehlt(object? sender, SavedChangesEventArgs e) => gespeichert = true;
    }

    private string Fingerabdruck() => JsonSerializer.Serialize(Entitaet, FingerabdruckOptionen);

    /// <summary>
    /// Disposing the session also disposes the context it was given.
    /// </summary>
    public ValueTask DisposeAsync() => _db.DisposeAsync();
}
