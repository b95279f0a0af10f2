/*
 * Reshapes the Firmenprofil table, creates five new tables (Artikel, Kundengruppe, Nummernkreis,
 * Kunde, Ansprechpartner), seeds five Nummernkreis rows and then adds the indexes. Up creates
 * tables in foreign-key order: Kundengruppe before Kunde, and Kunde before Ansprechpartner. Down
 * runs the same steps backwards: it drops dependent tables first, then removes the added
 * Firmenprofil columns and renames the address columns back. Column names, lengths and nullability
 * match the model built in BuildTargetModel, so changing one side without the other makes the next
 * migration show a difference.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class Stammdaten : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping Geschaeftsfuehrer discards its stored values. Down re-adds the column but
            // leaves it empty.
            migrationBuilder.DropColumn(
                name: "Geschaeftsfuehrer",
                table: "Firmenprofil");

            // These four renames move the existing address columns under the Anschrift_ prefix. EF
            // Core gives that prefix to the members of the complex property Anschrift in the
            // model. Renaming rather than dropping and re-adding keeps addresses already stored in
            // existing rows.
            migrationBuilder.RenameColumn(
                name: "Strasse",
                table: "Firmenprofil",
                newName: "Anschrift_Strasse");

            migrationBuilder.RenameColumn(
                name: "Plz",
                table: "Firmenprofil",
                newName: "Anschrift_Plz");

            migrationBuilder.RenameColumn(
                name: "Ort",
                table: "Firmenprofil",
                newName: "Anschrift_Ort");

            migrationBuilder.RenameColumn(
                name: "Land",
                table: "Firmenprofil",
                newName: "Anschrift_Land");

            // Zusatz is the only optional member of the address, so it is added as a nullable
            // column and existing rows get null.
            migrationBuilder.AddColumn<string>(
                name: "Anschrift_Zusatz",
                table: "Firmenprofil",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            // Inhaber and Registergericht are optional texts, so existing rows simply get null.
            migrationBuilder.AddColumn<string>(
                name: "Inhaber",
                table: "Firmenprofil",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Registergericht",
                table: "Firmenprofil",
                type: "TEXT",
                maxLength: 100,
                nullable: true);

            // The column is non-nullable, so existing Firmenprofil rows need a value; the default
            // of 14 fills them when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "StandardZahlungszielTage",
                table: "Firmenprofil",
                type: "INTEGER",
                nullable: false,
                defaultValue: 14);

            // Nettopreis and Steuersatz are stored as TEXT, matching the string properties in the
            // model. The unique constraint on Artikelnummer is added by the index near the end of
            // Up, not here.
            migrationBuilder.CreateTable(
                name: "Artikel",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Artikelnummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    Bezeichnung = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Beschreibung = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    EinheitCode = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false),
                    Nettopreis = table.Column<string>(type: "TEXT", nullable: false),
                    Steuersatz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Artikel", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "Kundengruppe",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Rabatt = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Kundengruppe", x => x.Id);
                });

            // Each row holds a Muster, the NaechsteNummer to hand out and a flag for a yearly
            // reset. LetztesJahr is nullable and stays null for the seeded rows.
            migrationBuilder.CreateTable(
                name: "Nummernkreis",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Typ = table.Column<int>(type: "INTEGER", nullable: false),
                    Muster = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    NaechsteNummer = table.Column<int>(type: "INTEGER", nullable: false),
                    JaehrlichZuruecksetzen = table.Column<bool>(type: "INTEGER", nullable: false),
                    LetztesJahr = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Nummernkreis", x => x.Id);
                });

            // Kunde must come after Kundengruppe because of the foreign key below. Both addresses
            // are flattened into prefixed columns. The required Lieferadresse members are
            // non-nullable even though HatAbweichendeLieferadresse exists, so every customer row
            // needs values in both address groups.
            migrationBuilder.CreateTable(
                name: "Kunde",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Kundennummer = table.Column<string>(type: "TEXT", maxLength: 40, nullable: false),
                    Typ = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Firmenname = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Anrede = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    Vorname = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Nachname = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    HatAbweichendeLieferadresse = table.Column<bool>(type: "INTEGER", nullable: false),
                    Email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Telefon = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    UstIdNr = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    LeitwegId = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    KundengruppeId = table.Column<int>(type: "INTEGER", nullable: true),
                    ZahlungszielTage = table.Column<int>(type: "INTEGER", nullable: true),
                    Rabatt = table.Column<string>(type: "TEXT", nullable: true),
                    Notiz = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    Rechnungsadresse_Land = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                    Rechnungsadresse_Ort = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Rechnungsadresse_Plz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Rechnungsadresse_Strasse = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Rechnungsadresse_Zusatz = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Lieferadresse_Land = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                    Lieferadresse_Ort = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Lieferadresse_Plz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Lieferadresse_Strasse = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Lieferadresse_Zusatz = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Kunde", x => x.Id);
                    // SetNull means deleting a Kundengruppe keeps its customers and sets their
                    // KundengruppeId to null, which is why that column is nullable.
                    table.ForeignKey(
                        name: "FK_Kunde_Kundengruppe_KundengruppeId",
                        column: x => x.KundengruppeId,
                        principalTable: "Kundengruppe",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Ansprechpartner is created last because its required KundeId references Kunde.
            migrationBuilder.CreateTable(
                name: "Ansprechpartner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    KundeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Anrede = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    Vorname = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Nachname = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Funktion = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Telefon = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ansprechpartner", x => x.Id);
                    // Cascade means deleting a Kunde also deletes all of its Ansprechpartner rows.
                    table.ForeignKey(
                        name: "FK_Ansprechpartner_Kunde_KundeId",
                        column: x => x.KundeId,
                        principalTable: "Kunde",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The explicit Ids 1 to 5 match the HasData entries in the model, so EF treats these
            // rows as seeded data. Typ 1 starts at 10001, and the others start at 1. The reset
            // flag is true exactly for the three rows (Typ 3 to 5) whose Muster contains {JJJJ}.
            migrationBuilder.InsertData(
                table: "Nummernkreis",
                columns: new[] { "Id", "JaehrlichZuruecksetzen", "LetztesJahr", "Muster", "NaechsteNummer", "Typ" },
                values: new object[,]
                {
                    { 1, false, null, "{#####}", 10001, 1 },
                    { 2, false, null, "A{####}", 1, 2 },
                    { 3, true, null, "AN-{JJJJ}-{####}", 1, 3 },
                    { 4, true, null, "RE-{JJJJ}-{####}", 1, 4 },
                    { 5, true, null, "GS-{JJJJ}-{####}", 1, 5 }
                });

            // The indexes are created after the seed insert. The Typ values 1 to 5 are distinct,
            // so the unique index on Nummernkreis.Typ builds without conflict.
            migrationBuilder.CreateIndex(
                name: "IX_Ansprechpartner_KundeId",
                table: "Ansprechpartner",
                column: "KundeId");

            // With this unique index, inserting a second Artikel with an existing Artikelnummer
            // fails with a constraint violation.
            migrationBuilder.CreateIndex(
                name: "IX_Artikel_Artikelnummer",
                table: "Artikel",
                column: "Artikelnummer",
                unique: true);

            // This is a plain index on the foreign key, used for lookups and for the SetNull
            // update when a group is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Kunde_KundengruppeId",
                table: "Kunde",
                column: "KundengruppeId");

            // Kundennummer must be unique across all customers.
            migrationBuilder.CreateIndex(
                name: "IX_Kunde_Kundennummer",
                table: "Kunde",
                column: "Kundennummer",
                unique: true);

            // Group names must be unique, so two Kundengruppe rows cannot share a Name.
            migrationBuilder.CreateIndex(
                name: "IX_Kundengruppe_Name",
                table: "Kundengruppe",
                column: "Name",
                unique: true);

            // The unique Typ allows only one number range per type. Inserting another row with Typ
            // 1 to 5 fails.
            migrationBuilder.CreateIndex(
                name: "IX_Nummernkreis_Typ",
                table: "Nummernkreis",
                column: "Typ",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Ansprechpartner is dropped before Kunde, and Kunde before Kundengruppe, which
            // reverses the foreign-key dependencies set up in Up.
            migrationBuilder.DropTable(
                name: "Ansprechpartner");

            migrationBuilder.DropTable(
                name: "Artikel");

            // Dropping Nummernkreis also removes the seeded rows and any counters advanced since.
            migrationBuilder.DropTable(
                name: "Nummernkreis");

            migrationBuilder.DropTable(
                name: "Kunde");

            migrationBuilder.DropTable(
                name: "Kundengruppe");

            // Removing these four columns discards their values. The address columns are only
            // renamed back, so their data survives.
            migrationBuilder.DropColumn(
                name: "Anschrift_Zusatz",
                table: "Firmenprofil");

            migrationBuilder.DropColumn(
                name: "Inhaber",
                table: "Firmenprofil");

            migrationBuilder.DropColumn(
                name: "Registergericht",
                table: "Firmenprofil");

            migrationBuilder.DropColumn(
                name: "StandardZahlungszielTage",
                table: "Firmenprofil");

            // The renames undo the Anschrift_ prefix and keep the stored street, postcode, city
            // and country values.
            migrationBuilder.RenameColumn(
                name: "Anschrift_Strasse",
                table: "Firmenprofil",
                newName: "Strasse");

            migrationBuilder.RenameColumn(
                name: "Anschrift_Plz",
                table: "Firmenprofil",
                newName: "Plz");

            migrationBuilder.RenameColumn(
                name: "Anschrift_Ort",
                table: "Firmenprofil",
                newName: "Ort");

            migrationBuilder.RenameColumn(
                name: "Anschrift_Land",
                table: "Firmenprofil",
                newName: "Land");

            // Geschaeftsfuehrer comes back as a nullable TEXT column with no length limit, and
            // every row holds null.
            migrationBuilder.AddColumn<string>(
                name: "Geschaeftsfuehrer",
                table: "Firmenprofil",
                type: "TEXT",
                nullable: true);
        }
    }
}
