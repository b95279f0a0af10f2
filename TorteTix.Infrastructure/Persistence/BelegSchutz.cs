/*
 * SQLite triggers that freeze a Beleg once its Status is Festgeschrieben. From then on, updates
 * and deletes of the Beleg, and inserts, updates and deletes of its BelegPosition rows, abort with
 * the message. TriggerNamen names the five triggers in the same order as Trigger.
 */
namespace TorteTix.Infrastructure.Persistence;

/// <summary>
/// DB-Trigger, die festgeschriebene Dokumente gegen Ändern/Löschen schützen (GoBD).
/// </summary>
internal static class BelegSchutz
{
    /// <summary>
    /// Quoted, so it is inserted as an SQL string literal.
    /// </summary>
    private const string Meldung = "'Festgeschriebene Belege duerfen nicht geaendert oder geloescht werden (GoBD).'";

    /// <summary>Die Namen aller Schutz-Trigger dieses Bereichs.</summary>
    public static readonly string[] TriggerNamen =
    [
        "TR_Beleg_Festgeschrieben_Update",
        "TR_Beleg_Festgeschrieben_Delete",
        "TR_BelegPosition_Festgeschrieben_Insert",
        "TR_BelegPosition_Festgeschrieben_Update",
        "TR_BelegPosition_Festgeschrieben_Delete",
    ];

    /// <summary>
    /// The checks read OLD.Status, so the update that sets Festgeschrieben still passes and only
    /// later changes abort. Position inserts look up the parent through NEW.BelegId because an
    /// insert has no OLD row.
    /// </summary>
    public static readonly string[] Trigger =
    [
        $"""
        CREATE TRIGGER TR_Beleg_Festgeschrieben_Update
        BEFORE UPDATE ON Beleg
        WHEN OLD.Status = 'Festgeschrieben'
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
        $"""
        CREATE TRIGGER TR_Beleg_Festgeschrieben_Delete
        BEFORE DELETE ON Beleg
        WHEN OLD.Status = 'Festgeschrieben'
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
        $"""
        CREATE TRIGGER TR_BelegPosition_Festgeschrieben_Insert
        BEFORE INSERT ON BelegPosition
        WHEN (SELECT Status FROM Beleg WHERE Id = NEW.BelegId) = 'Festgeschrieben'
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
        $"""
        CREATE TRIGGER TR_BelegPosition_Festgeschrieben_Update
        BEFORE UPDATE ON BelegPosition
        WHEN (SELECT Status FROM Beleg WHERE Id = OLD.BelegId) = 'Festgeschrieben'
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
        $"""
        CREATE TRIGGER TR_BelegPosition_Festgeschrieben_Delete
        BEFORE DELETE ON BelegPosition
        WHEN (SELECT Status FROM Beleg WHERE Id = OLD.BelegId) = 'Festgeschrieben'
        BEGIN
            SELECT RAISE(ABORT, {Meldung});
        END;
        """,
    ];
}
