/*
 * Migration step that adds two tables to the SQLite schema: a settings table made only of integer
 * account and number fields plus a short text field, and a payment table whose rows each point to
 * a Beleg row. Up creates both tables, then builds two indexes on the payment table. Down drops
 * both tables again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class Zahlungen : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This table has only its primary key and no foreign keys, so its position among the
            // other creates does not matter.
            migrationBuilder.CreateTable(
                name: "DatevEinstellungen",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Beraternummer = table.Column<int>(type: "INTEGER", nullable: false),
                    Mandantennummer = table.Column<int>(type: "INTEGER", nullable: false),
                    Kontenrahmen = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    Konto0 = table.Column<int>(type: "INTEGER", nullable: false),
                    Konto7 = table.Column<int>(type: "INTEGER", nullable: false),
                    Konto19 = table.Column<int>(type: "INTEGER", nullable: false),
                    KontoIgLieferung = table.Column<int>(type: "INTEGER", nullable: false),
                    KontoReverseCharge = table.Column<int>(type: "INTEGER", nullable: false),
                    KontoKleinunternehmer = table.Column<int>(type: "INTEGER", nullable: false),
                    Sachkontenlaenge = table.Column<int>(type: "INTEGER", nullable: false),
                    Sammeldebitor = table.Column<int>(type: "INTEGER", nullable: false),
                    WirtschaftsjahrBeginnMonat = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DatevEinstellungen", x => x.Id);
                });

            // Betrag is a required TEXT column with no length limit, because the model maps it as
            // a string property.
            migrationBuilder.CreateTable(
                name: "Zahlung",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BelegId = table.Column<int>(type: "INTEGER", nullable: false),
                    Datum = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Betrag = table.Column<string>(type: "TEXT", nullable: false),
                    Zahlungsart = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Notiz = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ErfasstAm = table.Column<DateTimeOffset>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Zahlung", x => x.Id);
                    // Restrict makes the database refuse to delete a Beleg that still has Zahlung
                    // rows. The Beleg table is not created here, so it must already exist when Up
                    // runs.
                    table.ForeignKey(
                        name: "FK_Zahlung_Beleg_BelegId",
                        column: x => x.BelegId,
                        principalTable: "Beleg",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // SQLite does not index foreign key columns on its own, so this index serves lookups
            // of payments by Beleg and the check run when a Beleg is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Zahlung_BelegId",
                table: "Zahlung",
                column: "BelegId");

            // Datum is stored as TEXT, and this index serves filtering and sorting by payment
            // date.
            migrationBuilder.CreateIndex(
                name: "IX_Zahlung_Datum",
                table: "Zahlung",
                column: "Datum");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes its rows. Neither dropped table references the other, so
            // the two drops can run in either order.
            migrationBuilder.DropTable(
                name: "DatevEinstellungen");

            migrationBuilder.DropTable(
                name: "Zahlung");
        }
    }
}
