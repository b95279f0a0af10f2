/*
 * Moves the SQLite schema one step forward and back. Up adds an accent-colour column to
 * Firmenprofil, creates tables for stored document files, mail settings, text templates and a send
 * log, adds their indexes, and finally runs each SQL statement from BelegDateiSchutz.Trigger. Down
 * undoes this in reverse order, dropping the triggers named in BelegDateiSchutz.TriggerNamen
 * before the tables. The designer half of the partial Ausgabe class records the resulting model
 * for EF Core.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class Ausgabe : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default lets SQLite add a NOT NULL column to a table that already has rows; each
            // existing Firmenprofil row gets #1D4ED8. The length of 7 fits a value shaped like
            // that default: a hash sign plus six hex digits.
            migrationBuilder.AddColumn<string>(
                name: "Akzentfarbe",
                table: "Firmenprofil",
                type: "TEXT",
                maxLength: 7,
                nullable: false,
                defaultValue: "#1D4ED8");

            // Each file row belongs to one Beleg and must carry its bytes in Inhalt. Sha256 is
            // limited to 64 characters, the length of a SHA-256 digest written as hex. The
            // Autoincrement annotation makes SQLite never reuse the Id of a deleted row.
            migrationBuilder.CreateTable(
                name: "BelegDatei",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BelegId = table.Column<int>(type: "INTEGER", nullable: false),
                    Art = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Dateiname = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    MimeType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Inhalt = table.Column<byte[]>(type: "BLOB", nullable: false),
                    Sha256 = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    ErstelltAm = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BelegDatei", x => x.Id);
                    // Restrict makes the database refuse to delete a Beleg while any BelegDatei
                    // row still points to it.
                    table.ForeignKey(
                        name: "FK_BelegDatei_Beleg_BelegId",
                        column: x => x.BelegId,
                        principalTable: "Beleg",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The mail settings table has no foreign keys. Port is an INTEGER column, and
            // KopieAnMich is stored as INTEGER 0 or 1 because SQLite has no boolean type.
            // PasswortVerschluesselt is nullable and has no length limit.
            migrationBuilder.CreateTable(
                name: "EmailEinstellungen",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    SmtpServer = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Port = table.Column<int>(type: "INTEGER", nullable: false),
                    Verschluesselung = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Benutzer = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    PasswortVerschluesselt = table.Column<string>(type: "TEXT", nullable: true),
                    AbsenderName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    AbsenderEmail = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    KopieAnMich = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailEinstellungen", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Textvorlage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Belegart = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    Betreff = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    Text = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Textvorlage", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Versandprotokoll",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BelegId = table.Column<int>(type: "INTEGER", nullable: false),
                    Zeitpunkt = table.Column<DateTimeOffset>(type: "TEXT", nullable: false),
                    Empfaenger = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    Betreff = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    Anhaenge = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: false),
                    Erfolgreich = table.Column<bool>(type: "INTEGER", nullable: false),
                    Fehler = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Versandprotokoll", x => x.Id);
                    // As with BelegDatei, a Beleg that has send-log entries cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Versandprotokoll_Beleg_BelegId",
                        column: x => x.BelegId,
                        principalTable: "Beleg",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // The uniqueness covers the pair: a Beleg may hold several files, but at most one per
            // Art. A second insert with the same BelegId and Art fails.
            migrationBuilder.CreateIndex(
                name: "IX_BelegDatei_BelegId_Art",
                table: "BelegDatei",
                columns: new[] { "BelegId", "Art" },
                unique: true);

            // This allows at most one template per Belegart.
            migrationBuilder.CreateIndex(
                name: "IX_Textvorlage_Belegart",
                table: "Textvorlage",
                column: "Belegart",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Versandprotokoll_BelegId",
                table: "Versandprotokoll",
                column: "BelegId");

            // These statements run after all CreateTable calls, so any table a trigger names
            // already exists. The designer model lists TR_BelegDatei_Delete and
            // TR_BelegDatei_Update on BelegDatei.
            foreach (var trigger in BelegDateiSchutz.Trigger)
            {
                migrationBuilder.Sql(trigger);
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The triggers are dropped first, by name. IF EXISTS lets the rollback continue when a
            // trigger is already gone.
            foreach (var trigger in BelegDateiSchutz.TriggerNamen)
            {
                migrationBuilder.Sql($"DROP TRIGGER IF EXISTS {trigger};");
            }

            migrationBuilder.DropTable(
                name: "BelegDatei");

            migrationBuilder.DropTable(
                name: "EmailEinstellungen");

            migrationBuilder.DropTable(
                name: "Textvorlage");

            migrationBuilder.DropTable(
                name: "Versandprotokoll");

            // This step runs last, reversing the first step of Up.
            migrationBuilder.DropColumn(
                name: "Akzentfarbe",
                table: "Firmenprofil");
        }
    }
}
