/*
 * Delegate shapes for asynchronous, cancellable work on one entity through an IAppDbContext.
 */
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.Application.Common;

/// <summary>
/// rueckgaengig takes an Action, so the work can hand over a callback.
/// </summary>
internal delegate Task TransaktionsArbeit<in T>(IAppDbContext db, T entitaet, Action<Action> rueckgaengig, CancellationToken ct);
internal delegate Task<Action> VorDemSpeichern<in T>(IAppDbContext db, T entitaet, CancellationToken ct);
