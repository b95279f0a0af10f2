/*
 * Kind of change recorded in the log: created, changed or deleted.
 */
namespace TorteTix.Domain.Protokoll;

public enum AuditAktion { Angelegt, Geaendert, Geloescht }
