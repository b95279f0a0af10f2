/*
 * SQLite trigger definitions that make every BelegDatei row unchangeable once it is inserted: any
 * UPDATE or DELETE is aborted with the message. TriggerNamen lists the trigger names in the same
 * order as Trigger.
 */
namespace TorteTix.Infrastructure.Persistence;

/// <summary>
/// DB-Trigger, der Original-Dateien gegen Ändern/Löschen schützt (GoBD).
/// </summary>
internal static class BelegDateiSchutz
{
    /// <summary>
    /// Includes its single quotes, so it is spliced in as an SQL string literal.
    /// </summary>
    private const string Meldung = "'Original-Dateien duerfen nicht geaendert oder geloescht werden (GoBD).'";

    /// <summary>Die Namen aller Schutz-Trigger dieses Bereichs.</summary>
    public static readonly string[] TriggerNamen =
    [
        "TR_BelegDatei_Update",
        "TR_BelegDatei_Delete",
    ];

    public static readonly string[] Trigger =
    [
        $"""
        CREATE TRIGGER TR_BelegDatei_Update
        BEFORE UPDATE ON BelegDatei
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
        $"""
        CREATE TRIGGER TR_BelegDatei_Delete
        BEFORE DELETE ON BelegDatei
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
    ];
}
