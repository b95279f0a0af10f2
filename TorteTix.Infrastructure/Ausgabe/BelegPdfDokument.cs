/*
 * Renders one Beleg as a QuestPDF document. QuestPDF calls GetMetadata, GetSettings and Compose,
 * and Compose hands the page header, content and footer to the private builders Kopf, Inhalt and
 * Fuss. Inhalt stacks these items in order: address block, heading, optional head text, line-item
 * table, totals, tax notes and optional foot text. All builders read the same four fields, which
 * the constructor sets. A draft gets a rotated watermark and no PDF/A conformance, and numbers,
 * amounts and dates are formatted with the shared German culture De.
 */
using System.Globalization;
using System.Linq;

using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace TorteTix.Infrastructure.Ausgabe;

/// <summary>
/// Gestaltung eines Belegs (Rechnung, Angebot, Korrekturrechnung): Absender oben, Empfänger im Fenster,
/// Daten rechts, die Positionen, die Summen, die Steuer- und Hinweistexte sowie die Stammdaten als Fußzeile.
/// Mit <c>alsEntwurf = true</c> wird der Beleg als Entwurf gestempelt (diagonaler Hinweis, PDF/A aus).
/// </summary>
internal sealed class BelegPdfDokument : IDocument
{
    /// <summary>
    /// German culture gives a comma as decimal separator and a dot for thousands, so 1234.5m
    /// formatted with "N2" becomes "1.234,50".
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// Assigned only in the constructor and read by every builder method.
    /// </summary>
    private Beleg beleg;
    private Absender absender;
    private Gestaltung gestaltung;
    private bool alsEntwurf;

    public BelegPdfDokument(Beleg beleg, Absender absender, Gestaltung gestaltung, bool alsEntwurf)
    {
        this.beleg = beleg;
        this.absender = absender;
        this.gestaltung = gestaltung;
        this.alsEntwurf = alsEntwurf;
    }

    private const string Textfarbe = "#222222";
    private const string Grau = "#6B7280";
    private const string Linie = "#D1D5DB";

    private string Akzent => gestaltung.Akzentfarbe;

    /// <summary>
    /// Combines the label from Bezeichnung() with the number; while Nummer is null the text
    /// "(Entwurf)" stands in, so an unnumbered document still has a title. It is used in the
    /// metadata, the running header and the heading.
    /// </summary>
    private string Titel => $"{beleg.Art.Bezeichnung()} {beleg.Nummer ?? "(Entwurf)"}";

    /// <summary>
    /// Subject falls back to Titel only when Betreff is null; an empty Betreff is kept as is.
    /// </summary>
    public DocumentMetadata GetMetadata() => new()
    {
        Title = Titel,
        Author = absender.Firmenname,
        Subject = beleg.Betreff ?? Titel,
        Creator = "TorteTix",
        Producer = "TorteTix",
        Language = "de-DE"
    };

    /// <summary>
    /// PDF/A-3B conformance is requested only for final documents; drafts turn it off.
    /// </summary>
    public DocumentSettings GetSettings() => new()
    {
        PDFA_Conformance = alsEntwurf ? PDFA_Conformance.None : PDFA_Conformance.PDFA_3B
    };

    /// <summary>
    /// One page definition is given, and QuestPDF flows the content over as many A4 pages as
    /// needed. The left margin is wider than the right.
    /// </summary>
    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.MarginTop(12, Unit.Millimetre);
            page.MarginBottom(12, Unit.Millimetre);
            page.MarginLeft(25, Unit.Millimetre);
            page.MarginRight(20, Unit.Millimetre);
            page.DefaultTextStyle(t => t.FontSize(9.5f).LineHeight(1.25f).FontColor(Textfarbe));

            if (alsEntwurf)
            {
                // The watermark sits in the foreground layer, so it is drawn over the content on
                // every page.
                page.Foreground().AlignCenter().AlignMiddle().Rotate(-35).Text("ENTWURF")
                    .FontSize(110).Bold().FontColor("#22DC2626");
            }

            page.Header().Element(Kopf);
            page.Content().Element(Inhalt);
            page.Footer().Element(Fuss);
        });
    }

    /// <summary>
    /// Exactly one of the two items shows on each page. ShowOnce puts the 24 mm band with the
    /// company name and optional logo on the first page only. SkipOnce shows the small running line
    /// with the name and title from the second page on.
    /// </summary>
    private void Kopf(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().ShowOnce().Height(24, Unit.Millimetre).Row(row =>
            {
                row.RelativeItem().AlignBottom().Text(absender.Firmenname).FontSize(16).Bold().FontColor(Akzent);
                // The logo is drawn only for a non-empty byte array. FitArea scales it into the 60
                // × 22 mm box.
                if (gestaltung.Logo is { Length: > 0 } logo)
                {
                    row.ConstantItem(60, Unit.Millimetre).AlignRight().AlignTop()
                       .Height(22, Unit.Millimetre).Image(logo).FitArea();
                }
            });

            col.Item().SkipOnce().PaddingBottom(6).BorderBottom(0.5f).BorderColor(Linie).Row(row =>
            {
                row.RelativeItem().Text(absender.Firmenname).FontSize(8).FontColor(Grau);
                row.RelativeItem().AlignRight().Text(Titel).FontSize(8).FontColor(Grau);
            });
        });
    }

    private void Inhalt(IContainer container)
    {
        // Spacing(10) separates the stacked items. The optional texts below are added only when
        // they are not blank, so no empty gap appears.
        container.PaddingTop(6, Unit.Millimetre).Column(col =>
        {
            col.Spacing(10);
            col.Item().Element(AnschriftUndDaten);
            col.Item().PaddingTop(8, Unit.Millimetre).Element(Ueberschrift);

            if (!string.IsNullOrWhiteSpace(beleg.Kopftext))
            {
                // Head and foot texts go through Ersetzt, so placeholders are resolved before
                // printing.
                col.Item().Text(Ersetzt(beleg.Kopftext));
            }

            col.Item().Element(Positionen);
            col.Item().Element(Summen);
            col.Item().Element(Hinweise);

            if (!string.IsNullOrWhiteSpace(beleg.Fusstext))
            {
                col.Item().PaddingTop(4).Text(Ersetzt(beleg.Fusstext));
            }
        });
    }

    private void AnschriftUndDaten(IContainer container)
    {
        // Layout is a fixed 85 mm recipient column, a flexible gap, then a fixed 78 mm data table
        // on the right.
        container.Row(row =>
        {
            // Empfänger im Fenster (85 mm breit)
            row.ConstantItem(85, Unit.Millimetre).Column(c =>
            {
                var a = absender.Anschrift;
                // A small underlined sender line is printed above the recipient name.
                c.Item().PaddingBottom(4)
                 .Text($"{absender.Firmenname} · {a.Strasse} · {a.Plz} {a.Ort}")
                 .FontSize(7).FontColor(Grau).Underline();
                c.Item().Text(beleg.EmpfaengerName).Bold();
                var adresse = beleg.Empfaengeradresse;
                if (!string.IsNullOrWhiteSpace(adresse.Zusatz))
                {
                    c.Item().Text(adresse.Zusatz);
                }
                c.Item().Text(adresse.Strasse);
                c.Item().Text($"{adresse.Plz} {adresse.Ort}");
                // A country line is added only for addresses outside Germany. It uses the name
                // found by Laender.Finden, falls back to the stored Land value, and is printed in
                // upper case.
                if (adresse.Land != Laender.Deutschland)
                {
                    c.Item().Text((Laender.Finden(adresse.Land)?.Name ?? adresse.Land).ToUpperInvariant());
                }
            });

            row.RelativeItem();

            // Daten rechts
            row.ConstantItem(78, Unit.Millimetre).Table(t =>
            {
                t.ColumnsDefinition(c =>
                {
                    c.ConstantColumn(30, Unit.Millimetre);
                    c.RelativeColumn();
                });

                // Adds a label cell and a value cell only when the value is not blank. This keeps
                // the two-column table filled in pairs, and a missing value drops the whole row.
                void Angabe(string? name, string? wert)
                {
                    if (string.IsNullOrWhiteSpace(wert))
                    {
                        return;
                    }

                    t.Cell().PaddingBottom(2).Text(name).FontSize(8.5f).FontColor(Grau);
                    t.Cell().PaddingBottom(2).AlignRight().Text(wert).FontSize(8.5f);
                }

                // The label depends on Art, and a missing number prints "Entwurf".
                Angabe(beleg.Art == Belegart.Angebot ? "Angebotsnr." : beleg.Art == Belegart.Rechnungskorrektur ? "Korrekturnr." : "Rechnungsnr.", beleg.Nummer ?? "Entwurf");
                Angabe("Datum", Datum(beleg.Datum));
                Angabe("Kundennr.", beleg.Kundennummer);
                if (beleg.LeistungVon is { } von)
                {
                    // A missing end date counts as the start date. Equal dates print one
                    // "Leistungsdatum"; different dates print a range labelled
                    // "Leistungszeitraum".
                    var bis = beleg.LeistungBis ?? von;
                    Angabe(bis == von ? "Leistungsdatum" : "Leistungszeitraum", bis == von ? Datum(von) : $"{Datum(von)} – {Datum(bis)}");
                }
                if (beleg.Art == Belegart.Angebot)
                {
                    // Passing null when no date is set makes Angabe skip the row.
                    Angabe("Gültig bis", beleg.GueltigBis is { } gb ? Datum(gb) : null);
                }
                else
                {
                    Angabe("Zahlbar bis", beleg.Faellig is { } f ? Datum(f) : null);
                }
                // The customer's VAT ID row appears only when the tax case requires it. The same
                // check controls the ID line in Hinweise.
                if (beleg.Steuerfall.BrauchtUstIdNrDesKunden())
                {
                    Angabe("Ihre USt-IdNr.", beleg.EmpfaengerUstIdNr);
                }
                Angabe("Leitweg-ID", beleg.EmpfaengerLeitwegId);
            });
        });
    }

    private void Ueberschrift(IContainer container)
    {
        container.Column(c =>
        {
            c.Item().Text(Titel).FontSize(16).Bold().FontColor(Akzent);
            if (!string.IsNullOrWhiteSpace(beleg.Betreff))
            {
                c.Item().PaddingTop(2).Text(beleg.Betreff).SemiBold();
            }
            // The reference to the corrected invoice needs a previous number; its date is appended
            // only when it is set.
            if (beleg.Art == Belegart.Rechnungskorrektur && beleg.VorgaengerNummer is not null)
            {
                c.Item().PaddingTop(2).Text($"Korrektur zu Rechnung {beleg.VorgaengerNummer}{(beleg.VorgaengerDatum is { } vd ? $" vom {Datum(vd)}" : "")}").FontColor(Grau);
            }
        });
    }

    private void Positionen(IContainer container)
    {
        // The discount column appears when any position has a non-zero discount. Rows with zero
        // then get an empty cell, so the cells stay aligned.
        var mitRabatt = beleg.Positionen.Any(p => p.RabattProzent != 0);
        // The VAT rate column is shown only under Regelbesteuerung.
        var mitSteuer = beleg.Steuerfall == Steuerfall.Regelbesteuerung;

        container.Table(t =>
        {
            // Column definitions, header cells and row cells must add the same optional columns in
            // the same order. If one of them differs, cells shift into the wrong columns.
            t.ColumnsDefinition(c =>
            {
                c.ConstantColumn(24);                 // Pos.
                c.RelativeColumn();                   // Bezeichnung
                c.ConstantColumn(44);                 // Menge
                c.ConstantColumn(52);                 // Einheit
                c.ConstantColumn(62);                 // Einzelpreis
                if (mitRabatt)
                {
                    c.ConstantColumn(38);             // Rabatt
                }
                if (mitSteuer)
                {
                    c.ConstantColumn(34);             // USt
                }
                c.ConstantColumn(68);                 // Gesamt
            });

            // A table header in QuestPDF is repeated on every page the table spans.
            t.Header(h =>
            {
                IContainer Kopfzelle(IContainer z) => z.BorderBottom(1).BorderColor(Akzent).PaddingVertical(4);

                h.Cell().Element(Kopfzelle).Text("Pos.").SemiBold();
                h.Cell().Element(Kopfzelle).Text("Bezeichnung").SemiBold();
                h.Cell().Element(Kopfzelle).AlignRight().Text("Menge").SemiBold();
                h.Cell().Element(Kopfzelle).PaddingLeft(6).Text("Einheit").SemiBold();
                h.Cell().Element(Kopfzelle).AlignRight().Text("Einzelpreis").SemiBold();
                if (mitRabatt)
                {
                    h.Cell().Element(Kopfzelle).AlignRight().Text("Rabatt").SemiBold();
                }
                if (mitSteuer)
                {
                    h.Cell().Element(Kopfzelle).AlignRight().Text("USt").SemiBold();
                }
                h.Cell().Element(Kopfzelle).AlignRight().Text("Gesamt").SemiBold();
            });

            IContainer Zelle(IContainer z) => z.BorderBottom(0.5f).BorderColor(Linie).PaddingVertical(5);

            // Rows are sorted by their Position number, not by collection order.
            foreach (var p in beleg.Positionen.OrderBy(p => p.Position))
            {
                t.Cell().Element(Zelle).Text(p.Position.ToString(De));
                t.Cell().Element(Zelle).PaddingRight(6).Column(c =>
                {
                    c.Item().Text(p.Bezeichnung);
                    if (!string.IsNullOrWhiteSpace(p.Beschreibung))
                    {
                        c.Item().Text(p.Beschreibung).FontSize(8).FontColor(Grau);
                    }
                });
                // "0.####" keeps up to four decimals and drops trailing zeros: 2.5000 prints "2,5"
                // and 3 prints "3".
                t.Cell().Element(Zelle).AlignRight().Text(p.Menge.ToString("0.####", De));
                // Einheiten.NameVon turns the unit code into its display name.
                t.Cell().Element(Zelle).PaddingLeft(6).Text(Einheiten.NameVon(p.EinheitCode));
                t.Cell().Element(Zelle).AlignRight().Text(Geld(p.Einzelpreis));
                if (mitRabatt)
                {
                    t.Cell().Element(Zelle).AlignRight().Text(p.RabattProzent == 0 ? "" : $"{p.RabattProzent.ToString("0.##", De)} %");
                }
                if (mitSteuer)
                {
                    t.Cell().Element(Zelle).AlignRight().Text($"{p.SteuerProzent.ToString("0.##", De)} %");
                }
                t.Cell().Element(Zelle).AlignRight().Text(Geld(p.Gesamtnetto));
            }
        });
    }

    /// <summary>
    /// Draws an 80 mm block on the right. The net and gross amounts come from the document's
    /// SummeNetto and SummeBrutto, and the per-rate tax lines come from beleg.Summen().
    /// </summary>
    private void Summen(IContainer container)
    {
        var summen = beleg.Summen();

        container.AlignRight().Width(80, Unit.Millimetre).Column(c =>
        {
            Zeile("Summe netto", beleg.SummeNetto);
            if (beleg.Steuerfall == Steuerfall.Regelbesteuerung)
            {
                foreach (var gruppe in summen.Gruppen)
                {
                    // One line per tax group. A 19 % group on 100 net reads "zzgl. 19 % USt auf
                    // 100,00 €", with the group's Steuer amount on the right.
                    Zeile($"zzgl. {gruppe.Prozent.ToString("0.##", De)} % USt auf {Geld(gruppe.Netto)}", gruppe.Steuer);
                }
            }
            else
            {
                // Other tax cases still show a tax line, with the amount 0,00 €.
                Zeile("Umsatzsteuer", 0);
            }

            c.Item().PaddingTop(4).BorderTop(1).BorderColor(Akzent).PaddingTop(4).Row(r =>
            {
                r.RelativeItem().Text("Gesamtbetrag").FontSize(11).Bold();
                r.ConstantItem(32, Unit.Millimetre).AlignRight().Text(Geld(beleg.SummeBrutto)).FontSize(11).Bold();
            });

            // The local function appends to the same column c, so the order of the calls is the
            // order of the printed lines.
            void Zeile(string name, decimal betrag) => c.Item().PaddingVertical(1.5f).Row(r =>
            {
                r.RelativeItem().Text(name).FontColor(Grau);
                r.ConstantItem(28, Unit.Millimetre).AlignRight().Text(Geld(betrag));
            });
        });
    }

    private void Hinweise(IContainer container)
    {
        container.Column(c =>
        {
            // The italic note appears only when Hinweistext returns text for the tax case.
            var hinweis = beleg.Steuerfall.Hinweistext();
            if (hinweis is not null)
            {
                c.Item().Text(hinweis).Italic();
            }
            if (beleg.Steuerfall.BrauchtUstIdNrDesKunden())
            {
                c.Item().Text($"USt-IdNr. Leistender: {absender.UstIdNr} · USt-IdNr. Leistungsempfänger: {beleg.EmpfaengerUstIdNr}").FontSize(8).FontColor(Grau);
            }
        });
    }

    /// <summary>
    /// The footer holds four columns with relative widths 0.9, 1, 1.45 and 1: sender address,
    /// contact, bank details, tax and register data. Optional values are skipped when blank. A
    /// centred page count follows the columns.
    /// </summary>
    private void Fuss(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().BorderTop(0.5f).BorderColor(Linie).PaddingTop(4)
                .DefaultTextStyle(t => t.FontSize(7).FontColor(Grau).LineHeight(1.2f)).Row(row =>
                {
                    var a = absender.Anschrift;
                    row.Spacing(8);
                    row.RelativeItem(0.9f).Column(c =>
                    {
                        c.Item().Text(absender.Firmenname).SemiBold();
                        if (!string.IsNullOrWhiteSpace(absender.Zusatz))
                        {
                            c.Item().Text(absender.Zusatz);
                        }
                        c.Item().Text(a.Strasse);
                        c.Item().Text($"{a.Plz} {a.Ort}");
                    });
                    row.RelativeItem().Column(c =>
                    {
                        if (!string.IsNullOrWhiteSpace(absender.Telefon))
                        {
                            c.Item().Text($"Tel. {absender.Telefon}");
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Email))
                        {
                            c.Item().Text(absender.Email);
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Webseite))
                        {
                            c.Item().Text(absender.Webseite);
                        }
                    });
                    row.RelativeItem(1.45f).Column(c =>
                    {
                        if (!string.IsNullOrWhiteSpace(absender.Bankname))
                        {
                            c.Item().Text(absender.Bankname);
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Iban))
                        {
                            c.Item().Text($"IBAN {IbanFormatiert(absender.Iban)}");
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Bic))
                        {
                            c.Item().Text($"BIC {absender.Bic}");
                        }
                    });
                    row.RelativeItem().Column(c =>
                    {
                        if (!string.IsNullOrWhiteSpace(absender.Steuernummer))
                        {
                            c.Item().Text($"St.-Nr. {absender.Steuernummer}");
                        }
                        if (!string.IsNullOrWhiteSpace(absender.UstIdNr))
                        {
                            c.Item().Text($"USt-IdNr. {absender.UstIdNr}");
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Inhaber))
                        {
                            c.Item().Text(absender.Inhaber);
                        }
                        if (!string.IsNullOrWhiteSpace(absender.Handelsregister))
                        {
                            // The register court is appended after a comma only when it is set.
                            c.Item().Text($"{absender.Handelsregister}{(string.IsNullOrWhiteSpace(absender.Registergericht) ? "" : $", {absender.Registergericht}")}");
                        }
                    });
                });

            // QuestPDF fills in the current page and total page count during layout, giving "Seite
            // x von y".
            col.Item().AlignCenter().PaddingTop(4).Text(t =>
            {
                t.DefaultTextStyle(s => s.FontSize(7).FontColor(Grau));
                t.Span("Seite ");
                t.CurrentPageNumber();
                t.Span(" von ");
                t.TotalPages();
            });
        });
    }

    /// <summary>
    /// Placeholder resolution is left to Platzhalter.Ersetzen, which gets the document and the
    /// sender's company name.
    /// </summary>
    private string Ersetzt(string text) => Platzhalter.Ersetzen(text, beleg, absender.Firmenname);

    /// <summary>
    /// 1234.5m becomes "1.234,50 €": two decimals, German separators and a trailing euro sign.
    /// </summary>
    private static string Geld(decimal betrag) => betrag.ToString("N2", De) + " €";

    /// <summary>
    /// A fixed day.month.year pattern with leading zeros.
    /// </summary>
    private static string Datum(DateOnly datum) => datum.ToString("dd.MM.yyyy", De);

    private static string IbanFormatiert(string iban)
    {
        // (Length + 3) / 4 rounds the group count up, and the last group takes whatever is left. A
        // 22-character string gives six groups: five of four characters and one of two, joined by
        // spaces. The string is split as given.
        var gruppen = Enumerable.Range(0, (iban.Length + 3) / 4).Select(i => iban.Substring(i * 4, Math.Min(4, iban.Length - i * 4)));
        return string.Join(" ", gruppen);
    }
}
