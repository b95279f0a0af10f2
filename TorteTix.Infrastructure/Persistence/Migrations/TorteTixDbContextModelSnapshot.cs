/*
 * Describes to Entity Framework Core the whole database model that the migrations in this folder
 * have built up. It covers every entity with its columns, storage types and length limits, plus
 * keys, indexes, declared triggers, seed rows and relationships. When a new migration is added, EF
 * Core compares this model with the one built from the current DbContext configuration and turns
 * the differences into migration steps, so this file has to match the migrations beside it. Each
 * entity is first declared with its columns, key and table, then reopened further down to add
 * foreign keys, owned types and navigations. EF merges repeated Entity calls for the same name
 * into one entity type, and entities are named by string rather than by CLR type.
 */
using System;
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
    partial class TorteTixDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This is a model annotation only; it creates no table or column and has no effect on
            // the schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            // Settings entity made almost entirely of integer columns; apart from the key there is
            // no index or unique constraint, so the schema itself does not limit how many rows
            // this table holds.
            modelBuilder.Entity("TorteTix.Domain.Auswertungen.DatevEinstellungen", b =>
                {
                    // The key is filled by the database on insert, and EF writes the new value
                    // back to the entity after saving. An entity added with Id left at 0 gets a
                    // generated key, while a non-zero Id is inserted as given. The same rule holds
                    // for every Id declared this way below.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("Beraternummer")
                        .HasColumnType("INTEGER");

                    // Kontenrahmen is the one text column here; it is required and limited to 10
                    // characters.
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

                    // The schema puts no range on these integers, so any check on length, account
                    // or month values happens outside the database.
                    b.Property<int>("Sachkontenlaenge")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Sammeldebitor")
                        .HasColumnType("INTEGER");

                    // Nothing in the schema restricts this column to the values 1 through 12; any
                    // integer is accepted on insert.
                    b.Property<int>("WirtschaftsjahrBeginnMonat")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("DatevEinstellungen", (string)null);
                });

            // Document table holding header data, recipient details and totals. BelegPosition,
            // BelegDatei, Versandprotokoll and Zahlung rows all point at a Beleg through their
            // BelegId columns, and the owned BelegZustand is kept in its own table.
            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // No length limit is set, so this nullable TEXT column accepts text of any
                    // size.
                    b.Property<string>("AbsenderDaten")
                        .HasColumnType("TEXT");

                    // Art is required and also leads the composite index with Datum further down.
                    b.Property<string>("Art")
                        .IsRequired()
                        .HasMaxLength(30)
                        .HasColumnType("TEXT");

                    b.Property<string>("Betreff")
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    // DateOnly and DateTimeOffset values are held in TEXT columns, so comparisons
                    // and ORDER BY in SQL run on the stored text, and the text format written by
                    // the provider decides sort order.
                    b.Property<DateOnly>("Datum")
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerEmail")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("EmpfaengerLeitwegId")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // Recipient name, address, email, VAT number and Leitweg ID are columns of the
                    // Beleg table itself, so later edits to the referenced Kunde row do not change
                    // these stored values in the database.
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

                    // Null means the column is empty; the schema does not tie this value to Status
                    // or any other column.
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

                    // Required foreign key to Kunde, configured further down with Restrict, so a
                    // Kunde that still has documents cannot be deleted.
                    b.Property<int>("KundeId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Kundennummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("LeistungBis")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("LeistungVon")
                        .HasColumnType("TEXT");

                    // Nummer may be null; the filtered unique index below lets any number of rows
                    // share a null Nummer while non-null values must be distinct.
                    b.Property<string>("Nummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    // Limited to 64 characters; the schema stores the text only and does not
                    // compute or check it.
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

                    // Amounts are string-typed TEXT columns. In SQL they compare as text, so
                    // '9.50' sorts after '10.00', and sums or range filters in raw queries need a
                    // numeric conversion first.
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

                    // VorgaengerId is a nullable integer with no relationship configured in this
                    // model, so the database does not check that the referenced Beleg exists or
                    // remove the value when that Beleg goes away.
                    b.Property<int?>("VorgaengerId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("VorgaengerNummer")
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    // Empfaengeradresse is a complex property, so its five fields become columns
                    // of the Beleg table rather than a separate table. IsRequired makes the
                    // address object itself non-null, while Zusatz inside it stays optional.
                    b.ComplexProperty<Dictionary<string, object>>("Empfaengeradresse", "TorteTix.Domain.Belege.Beleg.Empfaengeradresse#Adresse", b1 =>
                        {
                            b1.IsRequired();

                            // Land is capped at two characters in every address block; longer
                            // values fail the length constraint EF knows about.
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

                    // Index on the foreign key, so loading all documents of one Kunde and the
                    // Restrict check when a Kunde is deleted avoid a full table scan.
                    b.HasIndex("KundeId");

                    // The filter keeps null Nummer values out of the unique index. For example,
                    // two drafts with Nummer null can coexist, but a second row with a Nummer
                    // already used by another row fails on insert or update.
                    b.HasIndex("Nummer")
                        .IsUnique()
                        .HasFilter("Nummer IS NOT NULL");

                    // Composite index with Art first; queries that filter on Art, or on Art and a
                    // Datum range, can use it, but a filter on Datum alone cannot use Datum as the
                    // leading column.
                    b.HasIndex("Art", "Datum");

                    // HasTrigger only tells EF that the table has a trigger of that name, and it
                    // neither creates the trigger nor describes its logic. EF then writes saves to
                    // this table without SQL clauses that conflict with triggers. Removing a name
                    // here changes how EF issues updates and deletes for the table.
                    b.ToTable("Beleg", (string)null, t =>
                        {
                            t.HasTrigger("TR_Beleg_Festgeschrieben_Delete");

                            t.HasTrigger("TR_Beleg_Festgeschrieben_Update");
                        });
                });

            // Stores whole files per document, with the bytes in the row itself and a unique
            // pairing of BelegId and Art.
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

                    // The file content is required and kept as a BLOB in the row, so loading a
                    // BelegDatei entity reads all bytes unless the query projects only other
                    // columns.
                    b.Property<byte[]>("Inhalt")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // 64 characters is exactly the length of a SHA-256 digest written as
                    // hexadecimal, two characters for each of its 32 bytes.
                    b.Property<string>("Sha256")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique over BelegId and Art, so Beleg 7 can hold one file of each Art, and
                    // adding a second file with the same Art to Beleg 7 fails. BelegId leads, so
                    // lookups by BelegId alone can use this index as well.
                    b.HasIndex("BelegId", "Art")
                        .IsUnique();

                    // Declares delete and update triggers on the table, with the same effect on
                    // EF's save statements as for Beleg.
                    b.ToTable("BelegDatei", (string)null, t =>
                        {
                            t.HasTrigger("TR_BelegDatei_Delete");

                            t.HasTrigger("TR_BelegDatei_Update");
                        });
                });

            // Line items of a Beleg, each carrying its own copies of article number, text, unit,
            // prices and tax values.
            modelBuilder.Entity("TorteTix.Domain.Belege.BelegPosition", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // ArtikelId is nullable and no relationship to Artikel is configured, so
                    // deleting an Artikel does not touch positions that carry its id.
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

                    // EinheitCode is required and limited to three characters, the same limit as
                    // on Artikel.
                    b.Property<string>("EinheitCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    // Price, quantity, discount and tax values are required string-typed TEXT
                    // columns, so the same text-ordering rule as the Beleg totals applies in SQL.
                    b.Property<string>("Einzelpreis")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Gesamtnetto")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Menge")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // There is no unique index on BelegId and Position, so the database accepts
                    // two lines with the same Position within one Beleg.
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

                    // Supports loading the positions of one Beleg and the cascade delete from
                    // Beleg configured below.
                    b.HasIndex("BelegId");

                    // Unlike Beleg, this table also declares an insert trigger, so EF treats
                    // inserts, updates and deletes here as trigger-affected.
                    b.ToTable("BelegPosition", (string)null, t =>
                        {
                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Delete");

                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Insert");

                            t.HasTrigger("TR_BelegPosition_Festgeschrieben_Update");
                        });
                });

            // Number sequences, one per Typ, with a pattern, the next value and a flag for yearly
            // reset.
            modelBuilder.Entity("TorteTix.Domain.Nummernkreise.Nummernkreis", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The bool is stored as an INTEGER column.
                    b.Property<bool>("JaehrlichZuruecksetzen")
                        .HasColumnType("INTEGER");

                    // LetztesJahr is nullable, and none of the seed rows below set it, so every
                    // seeded row starts with null here.
                    b.Property<int?>("LetztesJahr")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Muster")
                        .IsRequired()
                        .HasMaxLength(40)
                        .HasColumnType("TEXT");

                    b.Property<int>("NaechsteNummer")
                        .HasColumnType("INTEGER");

                    // Typ is stored as an integer, and the unique index below allows one row per
                    // Typ value.
                    b.Property<int>("Typ")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Typ")
                        .IsUnique();

                    b.ToTable("Nummernkreis", (string)null);

                    // Seed rows that EF inserts through a migration with fixed keys 1 to 5 and Typ
                    // values 1 to 5. Editing a value here is picked up as an update at the next
                    // migration. Because Typ is unique, inserting another row with Typ 1 to 5
                    // fails. Typ 1 starts at 10001, the other four at 1, and only rows 3, 4 and 5
                    // have JaehrlichZuruecksetzen set to true.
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

            // Audit rows refer to any entity by the pair Objektart and ObjektId rather than by a
            // foreign key, so deleting the described row leaves its audit entries in place.
            modelBuilder.Entity("TorteTix.Domain.Protokoll.AuditEintrag", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Aenderungen has no length limit and may be null.
                    b.Property<string>("Aenderungen")
                        .HasColumnType("TEXT");

                    b.Property<string>("Aktion")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Benutzer")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Bezeichnung")
                        .HasMaxLength(300)
                        .HasColumnType("TEXT");

                    b.Property<int>("ObjektId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Objektart")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("Zeitpunkt")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Index for filtering or ordering entries by time; as a TEXT column it sorts
                    // by the stored text.
                    b.HasIndex("Zeitpunkt");

                    // Composite index that serves the lookup of all entries for one object, with
                    // Objektart first and ObjektId second.
                    b.HasIndex("Objektart", "ObjektId");

                    // Delete and update triggers are declared here; insert is not among them.
                    b.ToTable("AuditEintrag", (string)null, t =>
                        {
                            t.HasTrigger("TR_AuditEintrag_Delete");

                            t.HasTrigger("TR_AuditEintrag_Update");
                        });
                });

            // Contact persons of a Kunde; they are removed together with their Kunde through the
            // cascade configured below.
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

                    // Only Nachname is required; Vorname, Anrede and the contact fields may all be
                    // null.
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

            // Article master data; Artikelnummer is required and unique.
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

                    // Nettopreis is a required TEXT column; SQL comparisons on it run on text
                    // rather than on numbers.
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

            // Company profile with a logo BLOB and a required address. Apart from the key there is
            // no constraint, so the schema does not restrict this table to one row.
            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Firmenprofil", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // The database fills in the default "#1D4ED8", which uses the full
                    // seven-character limit, when an insert leaves this column out. With
                    // ValueGeneratedOnAdd, EF omits the column when the property still holds its
                    // CLR default on insert, so the database default applies.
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

                    // Iban allows up to 42 characters, and Bic allows up to 11.
                    b.Property<string>("Iban")
                        .HasMaxLength(42)
                        .HasColumnType("TEXT");

                    b.Property<string>("Inhaber")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IstKleinunternehmer")
                        .HasColumnType("INTEGER");

                    // Logo is an optional BLOB, so a null means no image is stored.
                    b.Property<byte[]>("Logo")
                        .HasColumnType("BLOB");

                    b.Property<string>("Registergericht")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // A plain integer with no default or range in the schema.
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

                    // Anschrift is a required complex property whose fields are stored as columns
                    // of the Firmenprofil table.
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

            // Customer master data with two required address blocks, an optional customer group
            // and a unique customer number.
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

                    // Firmenname, Vorname and Nachname are all optional, so the schema does not
                    // require any name at all; Typ is the required distinguishing text.
                    b.Property<string>("Firmenname")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // The flag is stored separately; both Lieferadresse and Rechnungsadresse are
                    // required complex properties, so their required columns must be filled
                    // whatever this flag holds.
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

                    // Rabatt is nullable TEXT on Kunde, while the same column on Kundengruppe is
                    // required.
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

                    // Nullable, so a null here is stored apart from any value, such as the
                    // profile's StandardZahlungszielTage.
                    b.Property<int?>("ZahlungszielTage")
                        .HasColumnType("INTEGER");

                    // Lieferadresse is stored as columns of the Kunde table, alongside the
                    // Rechnungsadresse columns below.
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

                    // Index on the optional group key, used when loading a group's customers and
                    // when the SetNull delete rule updates them.
                    b.HasIndex("KundengruppeId");

                    // Kundennummer is required and unique, so a second Kunde with an existing
                    // number is rejected by the database.
                    b.HasIndex("Kundennummer")
                        .IsUnique();

                    b.ToTable("Kunde", (string)null);
                });

            // Customer groups with a unique Name and a required discount value.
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

                    // Unique Name, so two groups with the same name cannot both be stored.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Kundengruppe", (string)null);
                });

            // Mail sending settings; the table carries no constraint beyond its key.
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

                    // No length limit is set, and the column may be null.
                    b.Property<string>("PasswortVerschluesselt")
                        .HasColumnType("TEXT");

                    // Port is a plain integer; the schema does not check its range.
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

            // Text templates keyed by document kind.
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

                    // Text allows up to 8000 characters, larger than any other text limit in this
                    // model.
                    b.Property<string>("Text")
                        .IsRequired()
                        .HasMaxLength(8000)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Unique Belegart, so each Belegart value has at most one template row, and
                    // inserting a second one for the same value fails.
                    b.HasIndex("Belegart")
                        .IsUnique();

                    b.ToTable("Textvorlage", (string)null);
                });

            // Send log with one row per sending attempt for a Beleg, covering recipient, subject,
            // attachments, outcome and error text.
            modelBuilder.Entity("TorteTix.Domain.Versand.Versandprotokoll", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    // Attachment information is one required string capped at 1000 characters.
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

                    // Fehler is nullable and capped at 2000 characters; Erfolgreich is a separate
                    // INTEGER-stored flag.
                    b.Property<string>("Fehler")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("Zeitpunkt")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("BelegId");

                    b.ToTable("Versandprotokoll", (string)null);
                });

            // Payments recorded against a Beleg, with an amount, date, capture time and payment
            // method.
            modelBuilder.Entity("TorteTix.Domain.Zahlungen.Zahlung", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("BelegId")
                        .HasColumnType("INTEGER");

                    // Betrag is a required TEXT column, so the same text-ordering rule as the
                    // document totals applies.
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

                    // Index on Datum for date-range queries over payments; the stored text format
                    // decides how ranges compare.
                    b.HasIndex("Datum");

                    b.ToTable("Zahlung", (string)null);
                });

            // Relationships are added here after all entities exist. Passing null as the
            // navigation name means Beleg has no navigation property to Kunde and only KundeId
            // links them. Restrict makes deleting a Kunde fail while any Beleg still refers to it.
            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    b.HasOne("TorteTix.Domain.Stammdaten.Kunde", null)
                        .WithMany()
                        .HasForeignKey("KundeId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // BelegZustand is owned by Beleg and kept in its own table BelegZustand. Its
                    // BelegId is both primary key and foreign key to the owner, which gives at
                    // most one row per Beleg, and EF loads it together with the Beleg.
                    b.OwnsOne("TorteTix.Domain.Belege.BelegZustand", "Zustand", b1 =>
                        {
                            b1.Property<int>("BelegId")
                                .HasColumnType("INTEGER");

                            b1.Property<string>("Angebotsstatus")
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            // StorniertDurchId is a nullable integer with no relationship
                            // configured, so the database does not check it against existing Beleg
                            // rows.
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

                    // Marks the owned Zustand as required, so every Beleg is expected to have its
                    // BelegZustand row.
                    b.Navigation("Zustand")
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegDatei", b =>
                {
                    // Restrict: a Beleg with stored files cannot be deleted until those BelegDatei
                    // rows are gone.
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.BelegPosition", b =>
                {
                    // Cascade: deleting a Beleg also deletes its positions, and Positionen is the
                    // collection navigation on Beleg. If the same Beleg has payments, files or
                    // send log rows, their Restrict rules still make the delete fail as a whole.
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany("Positionen")
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Ansprechpartner", b =>
                {
                    // Cascade with the Ansprechpartner collection on Kunde, so deleting a Kunde
                    // removes its contacts. This only succeeds when the Restrict rule from Beleg
                    // does not block the delete.
                    b.HasOne("TorteTix.Domain.Stammdaten.Kunde", null)
                        .WithMany("Ansprechpartner")
                        .HasForeignKey("KundeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    // Optional relationship with SetNull. For example, deleting group 3 sets
                    // KundengruppeId to null on every Kunde in group 3 instead of blocking the
                    // delete or removing those customers.
                    b.HasOne("TorteTix.Domain.Stammdaten.Kundengruppe", "Kundengruppe")
                        .WithMany()
                        .HasForeignKey("KundengruppeId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.Navigation("Kundengruppe");
                });

            modelBuilder.Entity("TorteTix.Domain.Versand.Versandprotokoll", b =>
                {
                    // Restrict: send log rows keep their Beleg from being deleted.
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Zahlungen.Zahlung", b =>
                {
                    // Restrict: a Beleg with recorded payments cannot be deleted.
                    b.HasOne("TorteTix.Domain.Belege.Beleg", null)
                        .WithMany()
                        .HasForeignKey("BelegId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("TorteTix.Domain.Belege.Beleg", b =>
                {
                    // Registers the Positionen collection declared in the BelegPosition
                    // relationship above as a navigation of Beleg.
                    b.Navigation("Positionen");
                });

            modelBuilder.Entity("TorteTix.Domain.Stammdaten.Kunde", b =>
                {
                    // Registers the Ansprechpartner collection on Kunde, matching the cascade
                    // relationship configured above.
                    b.Navigation("Ansprechpartner");
                });
#pragma warning restore 612, 618
        }
    }
}
