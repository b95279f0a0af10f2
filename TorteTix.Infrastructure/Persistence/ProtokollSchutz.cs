namespace TorteTix.Infrastructure.Persistence;

// GoBD: das Änderungsprotokoll darf nicht nachträglich veränderbar sein.
// Ein SQLite-Trigger macht UPDATE/DELETE auf dieser EINEN Tabelle unmöglich –
// unabhängig davon, über welchen Pfad (EF Core, Skript, Werkzeug) jemand will.
internal static class ProtokollSchutz
{
    public static readonly string[] TriggerNamen =
        ["TR_AuditEintrag_Update", "TR_AuditEintrag_Delete"];

    /// <summary>
    /// The message keeps its SQL single quotes because it is spliced directly into RAISE as a
    /// string literal.
    /// </summary>
    private const string Meldung = "'Das Aenderungsprotokoll darf nicht geaendert oder geloescht werden (GoBD).'";

    /// <summary>
    /// The trigger names must match TriggerNamen, since both arrays describe the same two triggers.
    /// </summary>
    public static readonly string[] Trigger =
    [
        $"CREATE TRIGGER TR_AuditEintrag_Update\nBEFORE UPDATE ON AuditEintrag\nBEGIN\n    SELECT RAISE(ABORT, {Meldung});\nEND;",
        $"CREATE TRIGGER TR_AuditEintrag_Delete\nBEFORE DELETE ON AuditEintrag\nBEGIN\n    SELECT RAISE(ABORT, {Meldung});\nEND;"
    ];
}
