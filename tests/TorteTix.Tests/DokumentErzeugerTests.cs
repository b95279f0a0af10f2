/*
 * Tests for the document generator, which turns an in-memory Beleg from Testdaten into a PDF and,
 * in some cases, a separate XRechnung XML. Each test fixes its Beleg directly via Festschreiben
 * with an epoch timestamp, without going through BelegService. The PDF bytes are read as Latin-1
 * and searched for text markers. The XML is parsed and queried through the two Cross Industry
 * Invoice namespaces.
 */
using System.Text;
using System.Xml.Linq;
using TorteTix.Application.Abstractions;
using TorteTix.Domain.Belege;

namespace TorteTix.Tests;

public class DokumentErzeugerTests : IAsyncLifetime
{
    private static readonly XNamespace Rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";
    private static readonly XNamespace Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
    private Umgebung _umgebung = null!;
    private IBelegDokumentErzeuger Erzeuger => _umgebung.Dienst<IBelegDokumentErzeuger>();
    private static readonly Absender Absender = Absender.Aus(Testdaten.Firmenprofil());
    private static readonly Gestaltung Gestaltung = new(null, "#1D4ED8");

    /// <summary>
    /// Only the generator is resolved, and the environment is constructed directly without
    /// StartenAsync.
    /// </summary>
    public Task InitializeAsync() { _umgebung = new Umgebung(); return Task.CompletedTask; }
    public Task DisposeAsync() => _umgebung.DisposeAsync().AsTask();

    /// <summary>
    /// Latin-1 maps every byte to one character, so binary PDF content decodes without errors and
    /// ASCII markers stay searchable.
    /// </summary>
    private static string Text(byte[] daten) => Encoding.Latin1.GetString(daten);

    [Fact]
    public void Festgeschriebene_Rechnung_ergibt_PDF_mit_E_Rechnung_und_XRechnung()
    {
        var beleg = Testdaten.FestgeschriebeneRechnung();

        var dokumente = Erzeuger.Erzeugen(beleg, Absender, Gestaltung, alsEntwurf: false);
        Assert.StartsWith("%PDF", Text(dokumente.Pdf));
        // The embedded invoice file and its metadata entries appear as plain text in the PDF
        // bytes.
        Assert.Contains("factur-x.xml", Text(dokumente.Pdf));
        Assert.Contains("<fx:DocumentFileName>factur-x.xml</fx:DocumentFileName>", Text(dokumente.Pdf));
        Assert.Contains("<fx:ConformanceLevel>EN 16931</fx:ConformanceLevel>", Text(dokumente.Pdf));
        var xml = XDocument.Parse(Encoding.UTF8.GetString(dokumente.XRechnung!));
        Assert.Equal("RE-2026-0001", xml.Descendants(Rsm + "ExchangedDocument").Single().Element(Ram + "ID")!.Value);
        Assert.Contains("xrechnung_3.0", xml.Descendants(Ram + "GuidelineSpecifiedDocumentContextParameter").Single().Value);
        Assert.Equal("Tortenwerk Müller", xml.Descendants(Ram + "SellerTradeParty").Single().Element(Ram + "Name")!.Value);
        Assert.Equal("Café Sonne GmbH", xml.Descendants(Ram + "BuyerTradeParty").Single().Element(Ram + "Name")!.Value);
        Assert.Equal(2, xml.Descendants(Ram + "IncludedSupplyChainTradeLineItem").Count());
        var summen = beleg.Summen();
        // Totals are compared in invariant format with two decimals, and there must be one tax
        // entry per tax group of the document.
        Assert.Equal(summen.Netto.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), xml.Descendants(Ram + "TaxBasisTotalAmount").Single().Value);
        Assert.Equal(summen.Brutto.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), xml.Descendants(Ram + "GrandTotalAmount").Single().Value);
        Assert.Equal(summen.Gruppen.Count, xml.Descendants(Ram + "ApplicableHeaderTradeSettlement").Single().Elements(Ram + "ApplicableTradeTax").Count());
    }

    [Fact]
    public void Ohne_Kunden_E_Mail_gibt_es_keine_XRechnung_aber_die_eingebettete_E_Rechnung()
    {
        var beleg = Testdaten.Rechnung();
        // The address is cleared before fixing, so the fixed document carries no recipient e-mail.
        beleg.EmpfaengerEmail = null;
        beleg.Festschreiben("RE-2026-0002", Absender, DateTimeOffset.UnixEpoch);

        var dokumente = Erzeuger.Erzeugen(beleg, Absender, Gestaltung, alsEntwurf: false);

        Assert.Null(dokumente.XRechnung);
        Assert.Contains("factur-x.xml", Text(dokumente.Pdf));
    }

    [Fact]
    public void Entwurf_und_Angebot_bekommen_nur_das_PDF()
    {
        // A draft is rendered with alsEntwurf, and an offer is fixed as usual. Neither gets XML,
        // inside or outside the PDF.
        var entwurf = Erzeuger.Erzeugen(Testdaten.Rechnung(), Absender, Gestaltung, alsEntwurf: true);
        var angebot = Testdaten.Rechnung();
        angebot.Art = Belegart.Angebot;
        angebot.Festschreiben("AN-2026-0001", Absender, DateTimeOffset.UnixEpoch);
        var angebotsDokumente = Erzeuger.Erzeugen(angebot, Absender, Gestaltung, alsEntwurf: false);

        Assert.StartsWith("%PDF", Text(entwurf.Pdf));
        Assert.Null(entwurf.XRechnung);
        Assert.DoesNotContain("factur-x.xml", Text(entwurf.Pdf));
        Assert.Null(angebotsDokumente.XRechnung);
        Assert.DoesNotContain("factur-x.xml", Text(angebotsDokumente.Pdf));
    }

    [Fact]
    public void Storno_ist_Typ_381_mit_Verweis_auf_die_Rechnung()
    {
        var storno = Testdaten.FestgeschriebeneRechnung().StornoErstellen(new DateOnly(2026, 11, 20));
        // Sums are recomputed on the correction before it is fixed and rendered.
        storno.SummenAktualisieren();
        storno.Festschreiben("RK-2026-0001", Absender, DateTimeOffset.UnixEpoch);

        var xml = XDocument.Parse(Encoding.UTF8.GetString(Erzeuger.Erzeugen(storno, Absender, Gestaltung, false).XRechnung!));

        // The correction is issued with type code 381 and references the original invoice number.
        Assert.Equal("381", xml.Descendants(Rsm + "ExchangedDocument").Single().Element(Ram + "TypeCode")!.Value);
        Assert.Equal("RE-2026-0001", xml.Descendants(Ram + "InvoiceReferencedDocument").Single().Element(Ram + "IssuerAssignedID")!.Value);
    }
}
