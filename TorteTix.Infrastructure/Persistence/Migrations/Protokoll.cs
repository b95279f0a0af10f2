/*
 * Creates the SQLite table AuditEintrag with an autoincrement integer key and two indexes, then
 * runs each raw SQL statement from ProtokollSchutz.Trigger. Down works in reverse order: it drops
 * each trigger named in ProtokollSchutz.TriggerNamen, then drops the table.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class Protokoll : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Zeitpunkt is a DateTimeOffset stored as TEXT. Aenderungen is the only text column
            // without a maxLength.
            migrationBuilder.CreateTable(
                name: "AuditEintrag",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Zeitpunkt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    Benutzer = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Aktion = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Objektart = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    ObjektId = table.Column<int>(type: "INTEGER", nullable: false),
                    Bezeichnung = table.Column<string>(type: "TEXT", maxLength: 300, nullable: true),
                    Aenderungen = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditEintrag", x => x.Id);
                });

            // The composite index serves lookups of all entries for one object, such as Objektart
            // and ObjektId 42, and also serves queries on Objektart alone as its leading column.
            migrationBuilder.CreateIndex(
                name: "IX_AuditEintrag_Objektart_ObjektId",
                table: "AuditEintrag",
                columns: new[] { "Objektart", "ObjektId" });

            // This index supports sorting or filtering entries by time.
            migrationBuilder.CreateIndex(
                name: "IX_AuditEintrag_Zeitpunkt",
                table: "AuditEintrag",
                column: "Zeitpunkt");

            // Unveränderlichkeit: Änderungs- und Löschsperre für das Protokoll.
            foreach (var anweisung in ProtokollSchutz.Trigger)
            {
                // The statements run as given, in list order, and only after the table exists,
                // because the triggers refer to it.
                migrationBuilder.Sql(anweisung);
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            foreach (var name in ProtokollSchutz.TriggerNamen)
            {
                // IF EXISTS keeps the rollback from failing when a trigger is already gone.
                migrationBuilder.Sql($"DROP TRIGGER IF EXISTS {name};");
            }

            migrationBuilder.DropTable(
                name: "AuditEintrag");
        }
    }
}
