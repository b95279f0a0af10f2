using System;
using System.Collections.Generic;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Nummernkreise;
using TorteTix.Domain.Stammdaten;
using TorteTix.Domain.Versand;
using TorteTix.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace TorteTix.Infrastructure.Persistence.Migrations
{
    [DbContext(typeof(TorteTixDbContext))]
    [Migration("20261113175502_Ausgabe")]
    partial class Ausgabe
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This snapshot is compared with the current model to produce the next migration. It
            // must match what Up leaves in the database, so keep it unedited.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            // Beleg is configured again further down for its relationships. EF Core merges all
            // Entity calls for the same type.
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

                    // Money amounts are stored as TEXT rather than REAL. This keeps decimal values
                    // exact in SQLite, but comparing or sorting them in SQL works on text, not
                    // numbers.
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

                    // The address is stored as columns of the Beleg row itself. It is a snapshot
                    // at the time of the document, separate from the customer's current address.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "Empfaengeradresse", "TorteTix.Domain.Belege.Beleg.Empfaengeradresse#Adresse", b1 =>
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

                    // The filter lets many Belege have no Nummer yet while issued numbers stay
                    // unique.
                    b.HasIndex("Nummer")
                        .IsUnique()
                        .HasFilter("Nummer IS NOT NULL");

                    b.HasIndex("Art", "Datum");

                    // Declaring the triggers tells EF Core that the table has triggers, so it
                    // avoids SQL forms that cannot be used with triggers. The trigger SQL itself
                    // is not defined here.
                    b.ToTable("Beleg", t =>
                        {
                            // The names say these triggers guard committed Belege. Updates or
                            // deletes of such rows may be rejected by the database, not by the
                            // application.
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

                    // This mirrors the unique (BelegId, Art) index created in Up.
                    b.HasIndex("BelegId", "Art")
                        .IsUnique();

                    // These trigger names must match BelegDateiSchutz.TriggerNamen, or Down and
                    // the model disagree with the database.
                    b.ToTable("BelegDatei", t =>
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

                    // Prices, quantities and percentages are TEXT for the same exactness reason as
                    // the Beleg sums.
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

                    // The Insert trigger here means even new positions can be blocked, so
                    // positions cannot be added to a locked Beleg.
                    b.ToTable("BelegPosition", t =>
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

                    // The seed rows are part of the model. Changing them produces a data
                    // migration, and renumbering an Id would rewrite an existing counter row.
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

                    // ValueGeneratedOnAdd together with the default means that leaving the value
                    // unset on insert lets the database fill in "#1D4ED8".
                    b.Property<string>("Akzentfarbe")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT")
                        .HasMaxLength(7)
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

                    // The logo bytes are stored in the row, so loading a Firmenprofil also loads
                    // the image unless the query projects it away.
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

                    // Rabatt is nullable on Kunde but required on Kundengruppe, so a customer can
                    // have no own discount.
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

                    // IsRequired means the Lieferadresse columns are always present.
                    // HatAbweichendeLieferadresse, not empty address columns, is what marks a
                    // separate delivery address.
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

            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    // Restrict stops a Kunde from being deleted while any Beleg refers to it.
                    // Belege copy the recipient's data, but the key still binds.
                    b.HasOne("TorteTix.Domain.Stammdaten.Kunde", null)
                        .WithMany()
                        .HasForeignKey("KundeId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // BelegZustand lives in its own table and shares its key with Beleg. This lets
                    // it change separately from the Beleg row that the triggers guard.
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

                    // A Beleg always loads with its Zustand, so creating a Beleg without one
                    // fails.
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
                    // Positions cascade with their Beleg. For committed Belege the Beleg and
                    // position delete triggers decide whether this can happen.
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
                    // When a Kundengruppe is deleted, its customers keep their rows and just lose
                    // the group link.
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
