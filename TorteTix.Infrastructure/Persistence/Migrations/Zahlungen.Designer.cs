using System;
using System.Collections.Generic;
using TorteTix.Domain.Belege;
using TorteTix.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

#pragma warning disable CA1861 // Avoid constant arrays as arguments
namespace TorteTix.Infrastructure.Persistence.Migrations
{
    [DbContext(typeof(TorteTixDbContext))]
    [Migration("20261113181820_Zahlungen")]
    partial class Zahlungen
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            modelBuilder.Entity("TorteTix.Domain.Auswertungen.DatevEinstellungen", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Beraternummer")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Kontenrahmen")
                        .IsRequired()
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<int>("Konto0")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Konto19")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Konto7")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KontoIgLieferung")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KontoKleinunternehmer")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KontoReverseCharge")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Mandantennummer")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Sachkontenlaenge")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Sammeldebitor")
                        .HasColumnType("INTEGER");

                    b.Property<int>("WirtschaftsjahrBeginnMonat")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("DatevEinstellungen", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("AbsenderDaten")
                        .HasColumnType("TEXT");

                    b.Property<string>("Art")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("TEXT");

                    b.Property<string>("Betreff")
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Datum")
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerEmail")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerLeitwegId")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerUstIdNr")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerZusatz")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("Faellig")
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset?>("FestgeschriebenAm")
                        .HasColumnType("TEXT");

                    b.Property<string>("Fusstext")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("GueltigBis")
                        .HasColumnType("TEXT");

                    b.Property<string>("Kopftext")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<int>("KundeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Kundennummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("LeistungBis")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("LeistungVon")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<string>("Pruefsumme")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Steuerfall")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<string>("SummeBrutto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SummeNetto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SummeSteuer")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("VorgaengerDatum")
                        .HasColumnType("TEXT");

                    b.Property<int?>("VorgaengerId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("VorgaengerNummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.ComplexProperty<Dictionary<string, object>>("Empfaengeradresse", "TorteTix.Domain.Belege.Beleg.Empfaengeradresse#Adresse", b1 =>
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

                    b.HasKey("Id");

                    b.HasIndex("KundeId");

                    b.HasIndex("Nummer")
                        .IsUnique()
                        .HasFilter("Nummer IS NOT NULL");

                    b.HasIndex("Art", "Datum");

                    b.ToTable("Beleg", null, t =>
                        {
                            t.HasTrigger("TR_Beleg_Festgeschrieben_Delete");

                            t.HasTrigger("TR_Beleg_Festgeschrieben_Update");
                        });
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegDatei", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Art")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<int>("BelegId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Dateiname")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("ErstelltAm")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Inhalt")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("BelegId", "Art")
                        .IsUnique();

                    b.ToTable("BelegDatei", null, t =>
                        {
                            t.HasTrigger("TR_BelegDatei_Delete");

                            t.HasTrigger("TR_BelegDatei_Update");
                        });
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegPosition", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ArtikelId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Artikelnummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<int>("BelegId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Beschreibung")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Bezeichnung")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("EinheitCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Einzelpreis")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Gesamtnetto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Menge")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Position")
                        .HasColumnType("INTEGER");

                    b.Property<string>("RabattProzent")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SteuerProzent")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Steuersatz")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("BelegId");

                    b.ToTable("BelegPosition", null, t =>
                        {
                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Delete");

                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Insert");

                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Update");
                        });
                });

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
                            Muster = "RK-{JJJJ}-{####}",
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

                    b.Property<string>("Akzentfarbe")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(7)
                        .HasColumnType("TEXT")
                        .HasDefaultValue("#1D4ED8");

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

                    b.ComplexProperty<Dictionary<string, object>>("Anschrift", "TorteTix.Domain.Stammdaten.Firmenprofil.Anschrift#Adresse", b1 =>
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

                    b.HasKey("Id");

                    b.ToTable("Firmenprofil", (string)null);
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

                    b.ComplexProperty<Dictionary<string, object>>("Lieferadresse", "TorteTix.Domain.Stammdaten.Kunde.Lieferadresse#Adresse", b1 =>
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

                    b.ComplexProperty<Dictionary<string, object>>("Rechnungsadresse", "TorteTix.Domain.Stammdaten.Kunde.Rechnungsadresse#Adresse", b1 =>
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

                    b.HasKey("Id");

                    b.HasIndex("KundengruppeId");

                    b.HasIndex("Kundennummer")
                        .IsUnique();

                    b.ToTable("Kunde", (string)null);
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

            modelBuilder.Entity("TorteTix.Domain.Versand.EmailEinstellungen", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("AbsenderEmail")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("AbsenderName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Benutzer")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("KopieAnMich")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PasswortVerschluesselt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Port")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SmtpServer")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Verschluesselung")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("EmailEinstellungen", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Versand.Textvorlage", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Belegart")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("TEXT");

                    b.Property<string>("Betreff")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("Text")
                        .IsRequired()
                        .HasMaxLength(8000)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Belegart")
                        .IsUnique();

                    b.ToTable("Textvorlage", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Versand.Versandprotokoll", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Anhaenge")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<int>("BelegId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Betreff")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<string>("Empfaenger")
                        .IsRequired()
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<bool>("Erfolgreich")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Fehler")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("Zeitpunkt")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("BelegId");

                    b.ToTable("Versandprotokoll", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Zahlungen.Zahlung", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("BelegId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Betrag")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Datum")
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("ErfasstAm")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notiz")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Zahlungsart")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("BelegId");

                    b.HasIndex("Datum");

                    b.ToTable("Zahlung", (string)null);
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    b.HasOne("TorteTix.Domain.Stammdaten.Kunde", null)
                        .WithMany()
                        .HasForeignKey("KundeId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.OwnsOne("TorteTix.Domain.Belege.BelegZustand", "Zustand", b1 =>
                        {
                            b1.Property<int>("BelegId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Angebotsstatus")
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            b1.Property<int?>("StorniertDurchId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("StorniertDurchNummer")
                                .HasMaxLength(40)
                                .HasColumnType("TEXT");

                            b1.HasKey("BelegId");

                            b1.ToTable("BelegZustand", (string)null);

                            b1.WithOwner()
                                .HasForeignKey("BelegId");
                        });

                    b.Navigation("Zustand")
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegDatei", b =>
                {
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegPosition", b =>
                {
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany("Positionen")
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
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

            modelBuilder.Entity("TorteTix.Domain.Versand.Versandprotokoll", b =>
                {
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Zahlungen.Zahlung", b =>
                {
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    b.Navigation("Positionen");
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    b.Navigation("Ansprechpartner");
                });
#pragma warning restore 612, 618
        }
    }
}
#pragma warning restore CA1861 // Avoid constant arrays as arguments
