using TorteTix.Domain.Belege;
using s2industries.ZUGFeRD;

namespace TorteTix.Infrastructure.Ausgabe;

/// <summary>
/// Erzeugt die strukturierte E-Rechnung als <b>CII-XML</b> („Cross Industry Invoice“,
/// ZUGFeRD 2.3) für einen festgeschriebenen Beleg.
///
/// <para>Bewusste Festlegungen:</para>
/// <list type="bullet">
///   <item><b>Syntax CII</b>; das Profil gibt der Aufrufer vor.</item>
///   <item><b>Rechnungskorrektur</b> (Storno) als <see cref="InvoiceType.CreditNote"/>, alle anderen Belege als
///         <see cref="InvoiceType.Invoice"/>.</item>
///   <item><b>E-Rechnungsadressen</b>: die <b>E-Mail</b> von Lieferant bzw. Empfänger.
///         Die Leitweg-ID steht als Käuferreferenz. Fehlt eine E-Mail, bleibt das Element weg.</item>
/// </list>
/// </summary>
internal static class ERechnungXml
{
    public static byte[] Erzeugen(Beleg b, Absender a, Profile profil)
    {
        // A missing number means the document is not finalized. Without a number there is no
        // invoice ID to write.
        if (b.Nummer is null)
            throw new InvalidOperationException("E-Rechnungen gibt es nur für festgeschriebene Belege.");

        string nummer = b.Nummer;
        // The document date is written at midnight; the time part carries no meaning.
        var e = InvoiceDescriptor.CreateInvoice(nummer, b.Datum.ToDateTime(TimeOnly.MinValue), CurrencyCodes.EUR, "");
        e.Type = b.Art == Belegart.Rechnungskorrektur ? InvoiceType.CreditNote : InvoiceType.Invoice;
        e.BusinessProcess = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";
        // Leitweg-ID = Käuferreferenz (BT-10, „Buyer reference“). Fehlt sie, tritt die
        // Kundennummer an ihre Stelle – nie ein leeres Pflichtfeld.
        e.ReferenceOrderNo = string.IsNullOrWhiteSpace(b.EmpfaengerLeitwegId)
            ? b.Kundennummer ?? "-"
            : b.EmpfaengerLeitwegId!;

        if (!string.IsNullOrWhiteSpace(b.Betreff))
            e.AddNote(b.Betreff);
        if (b.Steuerfall.Hinweistext() is { } hinweis)
            e.AddNote(hinweis);

        // ----- Lieferant (Absender) -----
        e.SetSeller(
            a.Firmenname, a.Anschrift.Plz, a.Anschrift.Ort, a.Anschrift.Strasse, Land(a.Anschrift.Land));
        // Without an owner name, the company name serves as the contact name.
        e.SetSellerContact(a.Inhaber ?? a.Firmenname, "", a.Email, a.Telefon, "");
        if (!string.IsNullOrWhiteSpace(a.UstIdNr))
            e.AddSellerTaxRegistration(a.UstIdNr, TaxRegistrationSchemeID.VA);       // USt-IdNr. → BT-31
        if (!string.IsNullOrWhiteSpace(a.Steuernummer))
            e.AddSellerTaxRegistration(a.Steuernummer, TaxRegistrationSchemeID.FC);  // Steuernummer → BT-32
        // E-Mail = 'EM' (BT-34) als elektronische Adresse des Lieferanten.
        if (!string.IsNullOrWhiteSpace(a.Email))
            e.SetSellerElectronicAddress(a.Email, ElectronicAddressSchemeIdentifiers.EM); // Lieferant: E-Mail

        // ----- Empfänger (Kunden-Snapshot) -----
        var ea = b.Empfaengeradresse;
        // The customer number doubles as the buyer ID. An unknown country code leaves the country
        // empty (null).
        e.SetBuyer(b.EmpfaengerName, ea.Plz, ea.Ort, ea.Strasse, Land(ea.Land), b.Kundennummer);
        if (!string.IsNullOrWhiteSpace(b.EmpfaengerUstIdNr))
            e.AddBuyerTaxRegistration(b.EmpfaengerUstIdNr, TaxRegistrationSchemeID.VA);
        if (!string.IsNullOrWhiteSpace(b.EmpfaengerEmail))
            e.SetBuyerElectronicAddress(b.EmpfaengerEmail, ElectronicAddressSchemeIdentifiers.EM);

        // Leistungszeitraum (BG-14) oder Einzeldatum.
        if (b.LeistungVon is { } von && b.LeistungBis is { } bis && bis != von)
            e.SetBillingPeriod(von.ToDateTime(TimeOnly.MinValue), bis.ToDateTime(TimeOnly.MinValue));
        else if (b.LeistungVon is { } tag)
            e.ActualDeliveryDate = tag.ToDateTime(TimeOnly.MinValue);
        // The place of service is always the recipient address, even when only a single delivery
        // date or no date is set.
        e.ShipTo = new Party                                                        // Leistungsort (BG-13) = Kunde
        {
            Name = b.EmpfaengerName, Street = ea.Strasse, Postcode = ea.Plz, City = ea.Ort,
            Country = Land(ea.Land),
        };

        // Vorgänger-Beleg (BG-3) bei Rechnungskorrekturen.
        if (b.Art == Belegart.Rechnungskorrektur && b.VorgaengerNummer is { } vg)
            e.AddInvoiceReferencedDocument(vg, b.VorgaengerDatum?.ToDateTime(TimeOnly.MinValue));

        // ----- Zahlung & Fälligkeit -----
        if (!string.IsNullOrWhiteSpace(a.Iban))
        {
            // SEPA-Überweisung; IBAN, BIC, Bankname und Kontoinhaber.
            e.SetPaymentMeans(PaymentMeansTypeCodes.SEPACreditTransfer, "Überweisung");
            // The account holder is always the company name, regardless of the owner.
            e.AddCreditorFinancialAccount(a.Iban, a.Bic, null, null, a.Bankname, a.Firmenname);
        }
        else
        {
            // Ohne Konto: Zahlart „ohne Angabe“.
            e.SetPaymentMeans(PaymentMeansTypeCodes.InstrumentNotDefined, "");
        }
        // A due date takes precedence. Only without one does the document type choose the text, so
        // a correction with a due date also reads "payable by".
        string fall = b.Faellig is { } fa ? $"Zahlbar bis {fa:dd.MM.yyyy} ohne Abzug."
                    : b.Art == Belegart.Rechnungskorrektur ? "Der Betrag wird erstattet bzw. verrechnet."
                                                  : "Zahlbar sofort ohne Abzug.";
        // Zahlbedingungen ohne Skonto.
        e.AddTradePaymentTerms(fall, b.Faellig?.ToDateTime(TimeOnly.MinValue));

        // ----- Positionen -----
        foreach (var sp in b.Positionen.OrderBy(p => p.Position))
        {
            // This uses the same mapping as the tax breakdown, so each line's category matches its
            // group. Only the category is needed per line; the exemption text goes on the
            // breakdown.
            var (kategorie, _) = Kategorie(b.Steuerfall, sp.SteuerProzent);
            // The discount is folded into the net unit price and rounded to 4 places with
            // midpoints away from zero. For example, 19.99 at 15 % gives 16.9915. No line or
            // header allowances are written, so the price already carries the reduction.
            decimal preis = Math.Round(sp.Einzelpreis * (1m - sp.RabattProzent / 100m), 4, MidpointRounding.AwayFromZero);
            // Der Nettopreis ist bereits rabattiert; der Positionsrabatt steht als Hinweis
            // in der Beschreibung.
            string? notiz = sp.RabattProzent != 0
                ? $"{sp.Beschreibung}{(string.IsNullOrWhiteSpace(sp.Beschreibung) ? "" : " – ")}abzgl. {sp.RabattProzent:0.##} % Rabatt auf {sp.Einzelpreis:0.00} €".Trim()
                : sp.Beschreibung;

            // The line net amount is the stored Gesamtnetto, not preis × Menge. The rounded unit
            // price can therefore differ slightly from the line total.
            e.AddTradeLineItem(
                sp.Position.ToString(),
                sp.Bezeichnung,
                preis,
                Einheit(sp.EinheitCode),
                notiz,
                null,
                null,
                sp.Menge,
                sp.Gesamtnetto,
                TaxTypes.VAT,
                kategorie,
                sp.SteuerProzent,
                null,
                null,
                sp.Artikelnummer,
                "");
        }

        // ----- Steueraufschlüsselung -----
        foreach (var gr in b.Summen().Gruppen)
        {
            // Exemption text and code are set only for small-business, reverse-charge and EU
            // cases. In the standard case both are null, and the rate decides between Z and S.
            var (kategorie, befreiungstext) = Kategorie(b.Steuerfall, gr.Prozent);
            e.AddApplicableTradeTax(
                gr.Netto,
                gr.Prozent,
                gr.Steuer,
                TaxTypes.VAT,
                kategorie,
                null,
                Befreiungscode(b.Steuerfall),
                befreiungstext);
        }

        // Header allowances, charges and the prepaid amount are all zero. The tax basis equals the
        // net sum, and the amount due equals the gross sum.
        e.SetTotals(
            b.SummeNetto, 0, 0, b.SummeNetto, b.SummeSteuer, b.SummeBrutto, 0, b.SummeBrutto);

        // The stream is disposed on return; ToArray copies its contents first.
        using var buf = new MemoryStream();
        e.Save(buf, ZUGFeRDVersion.Version23, profil, ZUGFeRDFormats.CII, null);
        return buf.ToArray();
    }

    private static (TaxCategoryCodes Kategorie, string? Befreiungstext) Kategorie(Steuerfall fall, decimal prozent)
        => fall switch
        {
            Steuerfall.Kleinunternehmer => (TaxCategoryCodes.E,  "Kleinunternehmer gemäß § 19 UStG"),
            Steuerfall.ReverseCharge    => (TaxCategoryCodes.AE, "Steuerschuldnerschaft des Leistungsempfängers (Reverse Charge)"),
            Steuerfall.InnergemeinschaftlicheLieferung => (TaxCategoryCodes.K,  "Steuerfreie innergemeinschaftliche Lieferung"),
            // Standardfall: kein Befreiungstext.
            _                           => (prozent == 0 ? TaxCategoryCodes.Z : TaxCategoryCodes.S, null),
        };

    /// <summary>
    /// Small-business returns no code here; only its text from Kategorie appears.
    /// </summary>
    private static TaxExemptionReasonCodes? Befreiungscode(Steuerfall fall) => fall switch
    {
        Steuerfall.ReverseCharge => TaxExemptionReasonCodes.Vatex_EU_AE,    // § 13b, Reverse Charge
        Steuerfall.InnergemeinschaftlicheLieferung => TaxExemptionReasonCodes.Vatex_EU_IC,    // Steuerbefreiung für innergemeinschaftliche Lieferungen
        _                        => null,
    };

    /// <summary>
    /// Ländercode → <see cref="CountryCodes"/>-Enum, ohne Beachtung der Groß-/Kleinschreibung.
    /// Unbekannter Code → <see langword="null"/>.
    /// </summary>
    private static CountryCodes? Land(string? code)
        => System.Enum.TryParse<CountryCodes>(code, ignoreCase: true, out var e) ? e : null;

    /// <summary>
    /// Unlike Land, this parse is case-sensitive. An unknown or differently cased code falls back
    /// to piece.
    /// </summary>
    private static QuantityCodes Einheit(string code)
        => System.Enum.TryParse<QuantityCodes>(code, out var q) ? q : QuantityCodes.C62;   // Stück als Rückfall
}
