using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    /// <summary>
    /// Erste Migration: das Firmenprofil in seiner ursprünglichen Form, die <see cref="Stammdaten"/> umbaut.
    /// </summary>
    [DbContext(typeof(TorteTixDbContext))]
    [Migration("20261113165000_Erstanlage")]
    public partial class Erstanlage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Firmenprofil",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Firmenname = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Zusatz = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Geschaeftsfuehrer = table.Column<string>(type: "TEXT", nullable: true),
                    Strasse = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Plz = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false),
                    Ort = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Land = table.Column<string>(type: "TEXT", maxLength: 2, nullable: false),
                    Steuernummer = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    UstIdNr = table.Column<string>(type: "TEXT", maxLength: 20, nullable: true),
                    Handelsregister = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Bankname = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Iban = table.Column<string>(type: "TEXT", maxLength: 42, nullable: true),
                    Bic = table.Column<string>(type: "TEXT", maxLength: 11, nullable: true),
                    Telefon = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Webseite = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    IstKleinunternehmer = table.Column<bool>(type: "INTEGER", nullable: false),
                    Logo = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Firmenprofil", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Firmenprofil");
        }
    }
}
