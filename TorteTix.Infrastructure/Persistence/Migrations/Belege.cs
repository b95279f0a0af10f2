/*
 * Creates the tables for documents (Beleg), their line items (BelegPosition) and a one-to-one
 * state row (BelegZustand), indexes them, and renames the pattern of number range 5; Down undoes
 * this in reverse. Up builds parent tables before children so each foreign key finds its
 * principal, and adds the SQL from BelegSchutz.Trigger last, once every table exists. Down drops
 * the triggers first, then the child tables before Beleg, and restores the old pattern.
 */
using System;
using TorteTix.Domain.Belege;
using TorteTix.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class Belege : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Amounts such as SummeNetto, SummeSteuer and SummeBrutto go into non-null TEXT
            // columns. The Empfaengeradresse_ columns at the end flatten the recipient address
            // into this table, with each column named by the address part it holds.
            migrationBuilder.CreateTable(
                name: "Beleg",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Art = table.Column<string>(type: "TEXT", maxLength: 30, nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Nummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Datum = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Faellig = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    LeistungVon = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    LeistungBis = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    GueltigBis = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    KundeId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmpfaengerName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    EmpfaengerZusatz = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    EmpfaengerUstIdNr = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    EmpfaengerLeitwegId = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    EmpfaengerEmail = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Kundennummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Steuerfall = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    Betreff = table.Column<string>(type: "TEXT", maxLength: 300, nullable: true),
                    Kopftext = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    Fusstext = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    SummeNetto = table.Column<string>(type: "TEXT", nullable: false),
                    SummeSteuer = table.Column<string>(type: "TEXT", nullable: false),
                    SummeBrutto = table.Column<string>(type: "TEXT", nullable: false),
                    VorgaengerId = table.Column<int>(type: "INTEGER", nullable: true),
                    VorgaengerNummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    VorgaengerDatum = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    AbsenderDaten = table.Column<string>(type: "TEXT", nullable: true),
                    Pruefsumme = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    FestgeschriebenAm = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    Empfaengeradresse_Land = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                    Empfaengeradresse_Ort = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Empfaengeradresse_Plz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Empfaengeradresse_Strasse = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Empfaengeradresse_Zusatz = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true)
                },
                constraints: table =>
                {
                    // The Sqlite:Autoincrement annotation on Id makes SQLite issue new ids above
                    // any used before, so an id freed by a deleted row is not given out again.
                    table.PrimaryKey("PK_Beleg", x => x.Id);
                    // With Restrict, SQLite refuses to delete a Kunde row while any Beleg still
                    // points at it; the customer must lose all its documents first.
                    table.ForeignKey(
                        name: "FK_Beleg_Kunde_KundeId",
                        column: x => x.KundeId,
                        principalTable: "Kunde",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each row belongs to exactly one Beleg through the non-null BelegId; Position is a
            // plain integer column with no uniqueness constraint here.
            migrationBuilder.CreateTable(
                name: "BelegPosition",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BelegId = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    ArtikelId = table.Column<int>(type: "INTEGER", nullable: true),
                    Artikelnummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true),
                    Bezeichnung = table.Column<string>(type: "TEXT", maxLength: 300, nullable: false),
                    Beschreibung = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    Menge = table.Column<string>(type: "TEXT", nullable: false),
                    EinheitCode = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false),
                    Einzelpreis = table.Column<string>(type: "TEXT", nullable: false),
                    RabattProzent = table.Column<string>(type: "TEXT", nullable: false),
                    Steuersatz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    SteuerProzent = table.Column<string>(type: "TEXT", nullable: false),
                    Gesamtnetto = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BelegPosition", x => x.Id);
                    // Cascade means deleting a Beleg also deletes all its BelegPosition rows in
                    // the same statement.
                    table.ForeignKey(
                        name: "FK_BelegPosition_Beleg_BelegId",
                        column: x => x.BelegId,
                        principalTable: "Beleg",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // BelegId is both the primary key and the foreign key, so a Beleg has at most one
            // BelegZustand row; all other columns may be null.
            migrationBuilder.CreateTable(
                name: "BelegZustand",
                columns: table => new
                {
                    BelegId = table.Column<int>(type: "INTEGER", nullable: false),
                    Angebotsstatus = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    StorniertDurchId = table.Column<int>(type: "INTEGER", nullable: true),
                    StorniertDurchNummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BelegZustand", x => x.BelegId);
                    // Cascade removes the state row together with its Beleg, so no state row
                    // outlives the document it describes.
                    table.ForeignKey(
                        name: "FK_BelegZustand_Beleg_BelegId",
                        column: x => x.BelegId,
                        principalTable: "Beleg",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Changes only the Muster column of the Nummernkreis row with Id 5 and leaves its
            // counter and reset flag as they were; Down writes the former pattern back.
            migrationBuilder.UpdateData(
                table: "Nummernkreis",
                keyColumn: "Id",
                keyValue: 5,
                column: "Muster",
                value: "RK-{JJJJ}-{####}");

            // A composite index on Art then Datum serves lookups that filter on Art alone or on
            // Art and Datum together; a filter on Datum alone cannot use it as the leading column.
            migrationBuilder.CreateIndex(
                name: "IX_Beleg_Art_Datum",
                table: "Beleg",
                columns: new[] { "Art", "Datum" });

            // Lets the Restrict check and queries by customer find a Kunde's documents without
            // scanning the whole Beleg table.
            migrationBuilder.CreateIndex(
                name: "IX_Beleg_KundeId",
                table: "Beleg",
                column: "KundeId");

            // The filter leaves null numbers out of the index, so any number of unnumbered Beleg
            // rows may exist while each non-null Nummer may occur only once; a second row with the
            // same number fails on insert or update.
            migrationBuilder.CreateIndex(
                name: "IX_Beleg_Nummer",
                table: "Beleg",
                column: "Nummer",
                unique: true,
                filter: "Nummer IS NOT NULL");

            // Supports loading a document's positions and the cascade delete from Beleg.
            migrationBuilder.CreateIndex(
                name: "IX_BelegPosition_BelegId",
                table: "BelegPosition",
                column: "BelegId");

            // Runs after all tables and indexes, because SQLite rejects a CREATE TRIGGER whose
            // table does not exist yet.
            foreach (var trigger in BelegSchutz.Trigger)
            {
                // Each entry is passed as raw SQL, so its text must be complete SQLite syntax on
                // its own.
                migrationBuilder.Sql(trigger);
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Triggers go first, while their tables still exist, so each DROP works on the named
            // trigger regardless of the later table drops.
            foreach (var name in BelegSchutz.TriggerNamen)
            {
                // IF EXISTS keeps Down from failing when a listed trigger is already gone.
                migrationBuilder.Sql($"DROP TRIGGER IF EXISTS {name};");
            }

            // Both child tables reference Beleg, so they are dropped before it; their order among
            // themselves does not matter.
            migrationBuilder.DropTable(
                name: "BelegPosition");

            migrationBuilder.DropTable(
                name: "BelegZustand");

            // Dropped last, after nothing references it any more.
            migrationBuilder.DropTable(
                name: "Beleg");

            // Restores the pattern row 5 had before Up ran, so a rollback leaves Nummernkreis as
            // it was.
            migrationBuilder.UpdateData(
                table: "Nummernkreis",
                keyColumn: "Id",
                keyValue: 5,
                column: "Muster",
                value: "GS-{JJJJ}-{####}");
        }
    }
}
