using System.Collections.Generic;
using TorteTix.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    [DbContext(typeof(TorteTixDbContext))]
    [Migration("20261113170935_Stammdaten")]
    partial class Stammdaten
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            modelBuilder.Entity("TorteTix.Domain.Nummernkreise.Nummernkreis", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("JaehrlichZuruecksetzen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("LetztesJahr")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Muster")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<int>("NaechsteNummer")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Typ")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Typ")
                        .IsUnique();

                    b.ToTable("Nummernkreis", (string)null);

                    b.HasData(
                        new
                        {
                            Id = 1,
                            JaehrlichZuruecksetzen = false,
                            Muster = "{#####}",
                            NaechsteNummer = 10001,
                            Typ = 1
                        },
                        new
                        {
                            Id = 2,
                            JaehrlichZuruecksetzen = false,
                            Muster = "A{####}",
                            NaechsteNummer = 1,
                            Typ = 2
                        },
                        new
                        {
                            Id = 3,
                            JaehrlichZuruecksetzen = true,
                            Muster = "AN-{JJJJ}-{####}",
                            NaechsteNummer = 1,
                            Typ = 3
                        },
                        new
                        {
                            Id = 4,
                            JaehrlichZuruecksetzen = true,
                            Muster = "RE-{JJJJ}-{####}",
                            NaechsteNummer = 1,
                            Typ = 4
                        },
                        new
                        {
                            Id = 5,
                            JaehrlichZuruecksetzen = true,
                            Muster = "GS-{JJJJ}-{####}",
                            NaechsteNummer = 1,
                            Typ = 5
                        });
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Ansprechpartner", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Anrede")
                        .HasMaxLength(30)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Funktion")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("KundeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Nachname")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefon")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Vorname")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("KundeId");

                    b.ToTable("Ansprechpartner", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Artikel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Artikelnummer")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<string>("Beschreibung")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("EinheitCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nettopreis")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Steuersatz")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Artikelnummer")
                        .IsUnique();

                    b.ToTable("Artikel", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Firmenprofil", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Bankname")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Bic")
                        .HasMaxLength(11)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Firmenname")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Handelsregister")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Iban")
                        .HasMaxLength(42)
                        .HasColumnType("TEXT");

                    b.Property<string>("Inhaber")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IstKleinunternehmer")
                        .HasColumnType("INTEGER");

                    b.Property<byte[]>("Logo")
                        .HasColumnType("BLOB");

                    b.Property<string>("Registergericht")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("StandardZahlungszielTage")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Steuernummer")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefon")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("UstIdNr")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Webseite")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Zusatz")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Firmenprofil", (string)null);

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Anschrift", "TorteTix.Domain.Stammdaten.Firmenprofil.Anschrift#Adresse", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("Land")
                                .IsRequired()
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Ort")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Plz")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Strasse")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Zusatz")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");
                        });
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Anrede")
                        .HasMaxLength(30)
                        .HasColumnType("TEXT");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Firmenname")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("HatAbweichendeLieferadresse")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("KundengruppeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Kundennummer")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<string>("LeitwegId")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Nachname")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notiz")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Rabatt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Telefon")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("Typ")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("UstIdNr")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Vorname")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int?>("ZahlungszielTage")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("KundengruppeId");

                    b.HasIndex("Kundennummer")
                        .IsUnique();

                    b.ToTable("Kunde", (string)null);

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Lieferadresse", "TorteTix.Domain.Stammdaten.Kunde.Lieferadresse#Adresse", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("Land")
                                .IsRequired()
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Ort")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Plz")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Strasse")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Zusatz")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Rechnungsadresse", "TorteTix.Domain.Stammdaten.Kunde.Rechnungsadresse#Adresse", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("Land")
                                .IsRequired()
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Ort")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Plz")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Strasse")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");

                            b1.Property<string>("Zusatz")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");
                        });
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kundengruppe", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Rabatt")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Kundengruppe", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Ansprechpartner", b =>
                {
                    b.HasOne("TorteTix.Domain.Stammdaten.Kunde", null)
                        .WithMany("Ansprechpartner")
                        .HasForeignKey("KundeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    b.HasOne("TorteTix.Domain.Stammdaten.Kundengruppe", "Kundengruppe")
                        .WithMany()
                        .HasForeignKey("KundengruppeId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Kundengruppe");
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    b.Navigation("Ansprechpartner");
                });
#pragma warning restore 612, 618
        }
    }
}
