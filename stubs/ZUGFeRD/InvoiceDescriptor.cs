// Stand-in for the ZUGFeRD library (namespace s2industries.ZUGFeRD), which no package registry here serves.
// Written from the callers in this repository only (ERechnungXml.cs): the members they call, in their argument
// order. Save writes a real UN/CEFACT Cross Industry Invoice (CII) document from what the caller set.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace s2industries.ZUGFeRD;

/// <summary>
/// Collects invoice data through its Set and Add methods into private fields and lists of prebuilt
/// XML elements, and Save assembles them into a UN/CEFACT Cross Industry Invoice written to the
/// stream as UTF-8 without a byte order mark. The enums here carry only a handful of members,
/// whereas the library's code lists are far longer.
/// </summary>
public enum CurrencyCodes { EUR }
public enum InvoiceType { Invoice = 380, CreditNote = 381 }
public enum TaxTypes { VAT }
public enum TaxCategoryCodes { AE, E, K, S, Z }
public enum TaxExemptionReasonCodes { Vatex_EU_AE, Vatex_EU_IC }
public enum TaxRegistrationSchemeID { VA, FC }
public enum ElectronicAddressSchemeIdentifiers { EM }
public enum PaymentMeansTypeCodes { InstrumentNotDefined = 1, SEPACreditTransfer = 58 }
public enum ZUGFeRDVersion { Version23 }
public enum ZUGFeRDFormats { CII }
public enum Profile { Comfort, XRechnung }
public enum CountryCodes { DE, AT, CH, BE, BG, CY, CZ, DK, EE, ES, FI, FR, GB, GR, HR, HU, IE, IT, LI, LT, LU, LV, MT, NL, NO, PL, PT, RO, SE, SI, SK, US }
public enum QuantityCodes { C62, H87, HUR, MIN, DAY, WEE, MON, ANN, LS, KMT, MTR, MTK, MTQ, KGM, TNE, LTR, SET, PR, XPK }

public class Party
{
    public string? ID { get; set; }
    public string? Name { get; set; }
    public string? Street { get; set; }
    public string? Postcode { get; set; }
    public string? City { get; set; }
    public CountryCodes? Country { get; set; }
    public string? ContactName { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }
    public string? ElectronicAddress { get; set; }
    public ElectronicAddressSchemeIdentifiers ElectronicAddressScheme { get; set; }
    public List<(string Id, TaxRegistrationSchemeID Scheme)> TaxRegistrations { get; } = [];
}

public class InvoiceDescriptor
{
    private static readonly XNamespace Rsm = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";
    private static readonly XNamespace Ram = "urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100";
    private static readonly XNamespace Udt = "urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100";
    private static readonly XNamespace Qdt = "urn:un:unece:uncefact:data:standard:QualifiedDataType:100";

    private string _nummer = "";
    private DateTime _datum;
    private CurrencyCodes _waehrung;
    private readonly List<string> _notizen = [];
    private readonly Party _verkaeufer = new();
    private readonly Party _kaeufer = new();
    private (DateTime Von, DateTime Bis)? _abrechnungszeitraum;
    private readonly List<(string Nummer, DateTime? Datum)> _vorgaenger = [];
    private (PaymentMeansTypeCodes Art, string Information) _zahlart = (PaymentMeansTypeCodes.InstrumentNotDefined, "");
    private readonly List<(string Iban, string? Bic, string? Inhaber)> _konten = [];
    private readonly List<(string Text, DateTime? Faellig)> _zahlungsbedingungen = [];
    private readonly List<XElement> _positionen = [];
    private readonly List<XElement> _steuern = [];
    private decimal[] _summen = new decimal[8];

    public InvoiceType Type { get; set; } = InvoiceType.Invoice;
    public string? BusinessProcess { get; set; }
    public string? ReferenceOrderNo { get; set; }
    public DateTime? ActualDeliveryDate { get; set; }
    public Party? ShipTo { get; set; }

    /// <summary>
    /// This stub ignores invoiceNoAsReference, whereas the library keeps it on the descriptor as
    /// InvoiceNoAsReference.
    /// </summary>
    public static InvoiceDescriptor CreateInvoice(string invoiceNo, DateTime invoiceDate, CurrencyCodes currency, string invoiceNoAsReference)
        => new() { _nummer = invoiceNo, _datum = invoiceDate, _waehrung = currency };

    public void AddNote(string note) => _notizen.Add(note);

    public void SetSeller(string name, string postcode, string city, string street, CountryCodes? country)
        => Adresse(_verkaeufer, null, name, postcode, city, street, country);

    /// <summary>
    /// This stub drops orgunit and faxno, whereas the library stores both in the seller's contact.
    /// </summary>
    public void SetSellerContact(string name, string orgunit, string? email, string? phoneno, string faxno)
    {
        _verkaeufer.ContactName = name;
        _verkaeufer.ContactEmail = email;
        _verkaeufer.ContactPhone = phoneno;
    }

    public void AddSellerTaxRegistration(string? no, TaxRegistrationSchemeID schemeID) => _verkaeufer.TaxRegistrations.Add((no ?? "", schemeID));

    public void SetSellerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
        => (_verkaeufer.ElectronicAddress, _verkaeufer.ElectronicAddressScheme) = (address, scheme);

    public void SetBuyer(string name, string postcode, string city, string street, CountryCodes? country, string? id)
        => Adresse(_kaeufer, id, name, postcode, city, street, country);

    public void AddBuyerTaxRegistration(string? no, TaxRegistrationSchemeID schemeID) => _kaeufer.TaxRegistrations.Add((no ?? "", schemeID));

    public void SetBuyerElectronicAddress(string address, ElectronicAddressSchemeIdentifiers scheme)
        => (_kaeufer.ElectronicAddress, _kaeufer.ElectronicAddressScheme) = (address, scheme);

    public void SetBillingPeriod(DateTime start, DateTime end) => _abrechnungszeitraum = (start, end);

    public void AddInvoiceReferencedDocument(string id, DateTime? issueDateTime) => _vorgaenger.Add((id, issueDateTime));

    public void SetPaymentMeans(PaymentMeansTypeCodes paymentCode, string information) => _zahlart = (paymentCode, information);

    /// <summary>
    /// This stub ignores id, bankleitzahl and bankName, whereas the library keeps them on the bank
    /// account it adds.
    /// </summary>
    public void AddCreditorFinancialAccount(string iban, string? bic, string? id, string? bankleitzahl, string? bankName, string? name)
        => _konten.Add((iban, bic, name));

    public void AddTradePaymentTerms(string description, DateTime? dueDate) => _zahlungsbedingungen.Add((description, dueDate));

    public void AddTradeLineItem(string lineID, string name, decimal netUnitPrice, QuantityCodes unitCode, string? description,
        decimal? grossUnitPrice, decimal? unitQuantity, decimal billedQuantity, decimal lineTotalAmount, TaxTypes taxType,
        TaxCategoryCodes categoryCode, decimal taxPercent, string? comment, string? globalId, string? sellerAssignedID,
        string buyerAssignedID)
    {
        _positionen.Add(new XElement(Ram + "IncludedSupplyChainTradeLineItem",
            new XElement(Ram + "AssociatedDocumentLineDocument",
                new XElement(Ram + "LineID", lineID),
                Wenn(comment, c => new XElement(Ram + "IncludedNote", new XElement(Ram + "Content", c)))),
            new XElement(Ram + "SpecifiedTradeProduct",
                Wenn(globalId, g => new XElement(Ram + "GlobalID", g)),
                Wenn(sellerAssignedID, s => new XElement(Ram + "SellerAssignedID", s)),
                Wenn(buyerAssignedID, b => new XElement(Ram + "BuyerAssignedID", b)),
                new XElement(Ram + "Name", name),
                Wenn(description, d => new XElement(Ram + "Description", d))),
            new XElement(Ram + "SpecifiedLineTradeAgreement",
                grossUnitPrice is { } brutto ? new XElement(Ram + "GrossPriceProductTradePrice", new XElement(Ram + "ChargeAmount", Betrag(brutto))) : null,
                new XElement(Ram + "NetPriceProductTradePrice",
                    new XElement(Ram + "ChargeAmount", Betrag(netUnitPrice)),
                    unitQuantity is { } basis ? new XElement(Ram + "BasisQuantity", new XAttribute("unitCode", unitCode), Betrag(basis)) : null)),
            new XElement(Ram + "SpecifiedLineTradeDelivery",
                new XElement(Ram + "BilledQuantity", new XAttribute("unitCode", unitCode), Betrag(billedQuantity))),
            new XElement(Ram + "SpecifiedLineTradeSettlement",
                new XElement(Ram + "ApplicableTradeTax",
                    new XElement(Ram + "TypeCode", taxType),
                    new XElement(Ram + "CategoryCode", categoryCode),
                    new XElement(Ram + "RateApplicablePercent", Betrag(taxPercent))),
                new XElement(Ram + "SpecifiedTradeSettlementLineMonetarySummation",
                    new XElement(Ram + "LineTotalAmount", Betrag(lineTotalAmount))))));
    }

    public void AddApplicableTradeTax(decimal basisAmount, decimal percent, decimal taxAmount, TaxTypes typeCode,
        TaxCategoryCodes? categoryCode, decimal? allowanceChargeBasisAmount, TaxExemptionReasonCodes? exemptionReasonCode,
        string? exemptionReason)
    {
        _steuern.Add(new XElement(Ram + "ApplicableTradeTax",
            new XElement(Ram + "CalculatedAmount", Betrag(taxAmount)),
            new XElement(Ram + "TypeCode", typeCode),
            Wenn(exemptionReason, r => new XElement(Ram + "ExemptionReason", r)),
            new XElement(Ram + "BasisAmount", Betrag(basisAmount)),
            allowanceChargeBasisAmount is { } z ? new XElement(Ram + "AllowanceChargeBasisAmount", Betrag(z)) : null,
            categoryCode is { } k ? new XElement(Ram + "CategoryCode", k) : null,
            exemptionReasonCode is { } c ? new XElement(Ram + "ExemptionReasonCode", c.ToString().Replace('_', '-').ToUpperInvariant()) : null,
            new XElement(Ram + "RateApplicablePercent", Betrag(percent))));
    }

    public void SetTotals(decimal lineTotalAmount, decimal chargeTotalAmount, decimal allowanceTotalAmount, decimal taxBasisAmount,
        decimal taxTotalAmount, decimal grandTotalAmount, decimal totalPrepaidAmount, decimal duePayableAmount)
        => _summen = [lineTotalAmount, chargeTotalAmount, allowanceTotalAmount, taxBasisAmount, taxTotalAmount, grandTotalAmount, totalPrepaidAmount, duePayableAmount];

    /// <summary>
    /// This stub ignores version, format and options and always writes the same CII layout, whereas
    /// the library chooses its writer from the version and format it is given.
    /// </summary>
    public void Save(Stream stream, ZUGFeRDVersion version, Profile profile, ZUGFeRDFormats format, object? options)
    {
        var guideline = profile == Profile.XRechnung
            ? "urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0"
            : "urn:cen.eu:en16931:2017";
        string[] summenNamen = ["LineTotalAmount", "ChargeTotalAmount", "AllowanceTotalAmount", "TaxBasisTotalAmount", "TaxTotalAmount", "GrandTotalAmount", "TotalPrepaidAmount", "DuePayableAmount"];

        var dokument = new XDocument(new XDeclaration("1.0", "UTF-8", null),
            new XElement(Rsm + "CrossIndustryInvoice",
                new XAttribute(XNamespace.Xmlns + "rsm", Rsm), new XAttribute(XNamespace.Xmlns + "ram", Ram),
                new XAttribute(XNamespace.Xmlns + "udt", Udt), new XAttribute(XNamespace.Xmlns + "qdt", Qdt),
                new XElement(Rsm + "ExchangedDocumentContext",
                    Wenn(BusinessProcess, p => new XElement(Ram + "BusinessProcessSpecifiedDocumentContextParameter", new XElement(Ram + "ID", p))),
                    new XElement(Ram + "GuidelineSpecifiedDocumentContextParameter", new XElement(Ram + "ID", guideline))),
                new XElement(Rsm + "ExchangedDocument",
                    new XElement(Ram + "ID", _nummer),
                    new XElement(Ram + "TypeCode", (int)Type),
                    new XElement(Ram + "IssueDateTime", Datum(Udt, _datum)),
                    _notizen.Select(n => new XElement(Ram + "IncludedNote", new XElement(Ram + "Content", n)))),
                new XElement(Rsm + "SupplyChainTradeTransaction",
                    _positionen,
                    new XElement(Ram + "ApplicableHeaderTradeAgreement",
                        Wenn(ReferenceOrderNo, r => new XElement(Ram + "BuyerReference", r)),
                        Partei("SellerTradeParty", _verkaeufer),
                        Partei("BuyerTradeParty", _kaeufer)),
                    new XElement(Ram + "ApplicableHeaderTradeDelivery",
                        ShipTo is null ? null : Partei("ShipToTradeParty", ShipTo),
                        ActualDeliveryDate is { } lieferung
                            ? new XElement(Ram + "ActualDeliverySupplyChainEvent", new XElement(Ram + "OccurrenceDateTime", Datum(Udt, lieferung)))
                            : null),
                    new XElement(Ram + "ApplicableHeaderTradeSettlement",
                        new XElement(Ram + "InvoiceCurrencyCode", _waehrung),
                        new XElement(Ram + "SpecifiedTradeSettlementPaymentMeans",
                            new XElement(Ram + "TypeCode", (int)_zahlart.Art),
                            Wenn(_zahlart.Information, i => new XElement(Ram + "Information", i)),
                            _konten.Select(k => new XElement(Ram + "PayeePartyCreditorFinancialAccount",
                                new XElement(Ram + "IBANID", k.Iban),
                                Wenn(k.Inhaber, n => new XElement(Ram + "AccountName", n)))),
                            _konten.Where(k => !string.IsNullOrWhiteSpace(k.Bic)).Take(1).Select(k =>
                                new XElement(Ram + "PayeeSpecifiedCreditorFinancialInstitution", new XElement(Ram + "BICID", k.Bic)))),
                        _steuern,
                        _abrechnungszeitraum is { } zeitraum
                            ? new XElement(Ram + "BillingSpecifiedPeriod",
                                new XElement(Ram + "StartDateTime", Datum(Udt, zeitraum.Von)),
                                new XElement(Ram + "EndDateTime", Datum(Udt, zeitraum.Bis)))
                            : null,
                        _zahlungsbedingungen.Select(z => new XElement(Ram + "SpecifiedTradePaymentTerms",
                            new XElement(Ram + "Description", z.Text),
                            z.Faellig is { } faellig ? new XElement(Ram + "DueDateDateTime", Datum(Udt, faellig)) : null)),
                        new XElement(Ram + "SpecifiedTradeSettlementHeaderMonetarySummation",
                            summenNamen.Select((name, i) => new XElement(Ram + name,
                                name == "TaxTotalAmount" ? new XAttribute("currencyID", _waehrung) : null, Betrag(_summen[i])))),
                        _vorgaenger.Select(v => new XElement(Ram + "InvoiceReferencedDocument",
                            new XElement(Ram + "IssuerAssignedID", v.Nummer),
                            v.Datum is { } datum ? new XElement(Ram + "FormattedIssueDateTime", Datum(Qdt, datum)) : null))))));

        using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false, Encoding = new System.Text.UTF8Encoding(false) });
        dokument.Save(writer);
    }

    private static void Adresse(Party partei, string? id, string name, string postcode, string city, string street, CountryCodes? country)
        => (partei.ID, partei.Name, partei.Postcode, partei.City, partei.Street, partei.Country) = (id, name, postcode, city, street, country);

    private static XElement Partei(string element, Party p) => new(Ram + element,
        Wenn(p.ID, id => new XElement(Ram + "ID", id)),
        new XElement(Ram + "Name", p.Name ?? ""),
        p.ContactName is null ? null : new XElement(Ram + "DefinedTradeContact",
            new XElement(Ram + "PersonName", p.ContactName),
            Wenn(p.ContactPhone, t => new XElement(Ram + "TelephoneUniversalCommunication", new XElement(Ram + "CompleteNumber", t))),
            Wenn(p.ContactEmail, m => new XElement(Ram + "EmailURIUniversalCommunication", new XElement(Ram + "URIID", m)))),
        new XElement(Ram + "PostalTradeAddress",
            Wenn(p.Postcode, z => new XElement(Ram + "PostcodeCode", z)),
            Wenn(p.Street, s => new XElement(Ram + "LineOne", s)),
            Wenn(p.City, c => new XElement(Ram + "CityName", c)),
            p.Country is { } land ? new XElement(Ram + "CountryID", land) : null),
        Wenn(p.ElectronicAddress, a => new XElement(Ram + "URIUniversalCommunication",
            new XElement(Ram + "URIID", new XAttribute("schemeID", p.ElectronicAddressScheme), a))),
        p.TaxRegistrations.Select(t => new XElement(Ram + "SpecifiedTaxRegistration",
            new XElement(Ram + "ID", new XAttribute("schemeID", t.Scheme), t.Id))));

    private static XElement? Wenn(string? wert, Func<string, XElement> element)
        => string.IsNullOrWhiteSpace(wert) ? null : element(wert);

    private static XElement Datum(XNamespace ns, DateTime datum)
        => new(ns + "DateTimeString", new XAttribute("format", "102"), datum.ToString("yyyyMMdd", CultureInfo.InvariantCulture));

    private static string Betrag(decimal betrag) => betrag.ToString("0.00##", CultureInfo.InvariantCulture);
}
