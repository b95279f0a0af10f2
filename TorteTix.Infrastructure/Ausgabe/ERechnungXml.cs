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
    public static byte[] Erzeugen(Beleg beleg, Absender absender, Profile profil)
    {
        // A missing number means the document is not finalized. Without a number there is no
        // invoice ID to write.
        if (beleg.Nummer is null)
            throw new InvalidOperationException("E-Rechnungen gibt es nur für festgeschriebene Belege.");

        // The document date is written at midnight; the time part carries no meaning.
        var rechnung = InvoiceDescriptor.CreateInvoice(beleg.Nummer, beleg.Datum.ToDateTime(TimeOnly.MinValue), CurrencyCodes.EUR, "");
        rechnung.Type = beleg.Art == Belegart.Rechnungskorrektur ? InvoiceType.CreditNote : InvoiceType.Invoice;
        rechnung.BusinessProcess = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";
        // Leitweg-ID = Käuferreferenz (BT-10, „Buyer reference“). Fehlt sie, tritt die
        // Kundennummer an ihre Stelle – nie ein leeres Pflichtfeld.
        rechnung.ReferenceOrderNo = string.IsNullOrWhiteSpace(beleg.EmpfaengerLeitwegId)
            ? beleg.Kundennummer ?? "-"
            : beleg.EmpfaengerLeitwegId;

        if (!string.IsNullOrWhiteSpace(beleg.Betreff))
            rechnung.AddNote(beleg.Betreff);
        if (beleg.Steuerfall.Hinweistext() is { } hinweis)
            rechnung.AddNote(hinweis);

        // ----- Lieferant (Absender) -----
        rechnung.SetSeller(
            absender.Firmenname, absender.Anschrift.Plz, absender.Anschrift.Ort, absender.Anschrift.Strasse, Land(absender.Anschrift.Land));
        // Without an owner name, the company name serves as the contact name.
        rechnung.SetSellerContact(absender.Inhaber ?? absender.Firmenname, "", absender.Email, absender.Telefon, "");
        if (!string.IsNullOrWhiteSpace(absender.UstIdNr))
            rechnung.AddSellerTaxRegistration(absender.UstIdNr, TaxRegistrationSchemeID.VA);       // USt-IdNr. → BT-31
        if (!string.IsNullOrWhiteSpace(absender.Steuernummer))
            rechnung.AddSellerTaxRegistration(absender.Steuernummer, TaxRegistrationSchemeID.FC);  // Steuernummer → BT-32
        // E-Mail = 'EM' (BT-34) als elektronische Adresse des Lieferanten.
        if (!string.IsNullOrWhiteSpace(absender.Email))
            rechnung.SetSellerElectronicAddress(absender.Email, ElectronicAddressSchemeIdentifiers.EM); // Lieferant: E-Mail

        // ----- Empfänger (Kunden-Snapshot) -----
        var adresse = beleg.Empfaengeradresse;
        // The customer number doubles as the buyer ID. An unknown country code leaves the country
        // empty (null).
        rechnung.SetBuyer(beleg.EmpfaengerName, adresse.Plz, adresse.Ort, adresse.Strasse, Land(adresse.Land), beleg.Kundennummer);
        if (!string.IsNullOrWhiteSpace(beleg.EmpfaengerUstIdNr))
            rechnung.AddBuyerTaxRegistration(beleg.EmpfaengerUstIdNr, TaxRegistrationSchemeID.VA);
        if (!string.IsNullOrWhiteSpace(beleg.EmpfaengerEmail))
            rechnung.SetBuyerElectronicAddress(beleg.EmpfaengerEmail, ElectronicAddressSchemeIdentifiers.EM);

        // Leistungszeitraum (BG-14) oder Einzeldatum.
        if (beleg.LeistungVon is { } von && beleg.LeistungBis is { } bis && bis != von)
            rechnung.SetBillingPeriod(von.ToDateTime(TimeOnly.MinValue), bis.ToDateTime(TimeOnly.MinValue));
        else if (beleg.LeistungVon is { } tag)
            rechnung.ActualDeliveryDate = tag.ToDateTime(TimeOnly.MinValue);
        // The place of service is always the recipient address, even when only a single delivery
        // date or no date is set.
        rechnung.ShipTo = new Party                                                        // Leistungsort (BG-13) = Kunde
        {
            Name = beleg.EmpfaengerName, Street = adresse.Strasse, Postcode = adresse.Plz, City = adresse.Ort,
            Country = Land(adresse.Land),
        };

        // Vorgänger-Beleg (BG-3) bei Rechnungskorrekturen.
        if (beleg.Art == Belegart.Rechnungskorrektur && beleg.VorgaengerNummer is { } vorgaenger)
            rechnung.AddInvoiceReferencedDocument(vorgaenger, beleg.VorgaengerDatum?.ToDateTime(TimeOnly.MinValue));

        // ----- Zahlung & Fälligkeit -----
        if (!string.IsNullOrWhiteSpace(absender.Iban))
        {
            // SEPA-Überweisung; IBAN, BIC, Bankname und Kontoinhaber.
            rechnung.SetPaymentMeans(PaymentMeansTypeCodes.SEPACreditTransfer, "Überweisung");
            // The account holder is always the company name, regardless of the owner.
            rechnung.AddCreditorFinancialAccount(absender.Iban, absender.Bic, null, null, absender.Bankname, absender.Firmenname);
        }
        else
        {
            // Ohne Konto: Zahlart „ohne Angabe“.
            rechnung.SetPaymentMeans(PaymentMeansTypeCodes.InstrumentNotDefined, "");
        }
        // A due date takes precedence. Only without one does the document type choose the text, so
        // a correction with a due date also reads "payable by".
        string zahlungsbedingung = beleg.Faellig is { } faellig ? $"Zahlbar bis {faellig:dd.MM.yyyy} ohne Abzug."
                    : beleg.Art == Belegart.Rechnungskorrektur ? "Der Betrag wird erstattet bzw. verrechnet."
                                                  : "Zahlbar sofort ohne Abzug.";
        // Zahlbedingungen ohne Skonto.
        rechnung.AddTradePaymentTerms(zahlungsbedingung, beleg.Faellig?.ToDateTime(TimeOnly.MinValue));

        // ----- Positionen -----
        foreach (var position in beleg.Positionen.OrderBy(p => p.Position))
        {
            // This uses the same mapping as the tax breakdown, so each line's category matches its
            // group. Only the category is needed per line; the exemption text goes on the
            // breakdown.
            var (kategorie, _) = Kategorie(beleg.Steuerfall, position.SteuerProzent);
            // The discount is folded into the net unit price and rounded to 4 places with
            // midpoints away from zero. For example, 19.99 at 15 % gives 16.9915. No line or
            // header allowances are written, so the price already carries the reduction.
            decimal preis = Math.Round(position.Einzelpreis * (1m - position.RabattProzent / 100m), 4, MidpointRounding.AwayFromZero);
            // Der Nettopreis ist bereits rabattiert; der Positionsrabatt steht als Hinweis
            // in der Beschreibung.
            string? notiz = position.RabattProzent != 0
                ? $"{position.Beschreibung}{(string.IsNullOrWhiteSpace(position.Beschreibung) ? "" : " – ")}abzgl. {position.RabattProzent:0.##} % Rabatt auf {position.Einzelpreis:0.00} €".Trim()
                : position.Beschreibung;

            // The line net amount is the stored Gesamtnetto, not preis × Menge. The rounded unit
            // price can therefore differ slightly from the line total.
            rechnung.AddTradeLineItem(
                position.Position.ToString(),
                position.Bezeichnung,
                preis,
                Einheit(position.EinheitCode),
                notiz,
                null,
                null,
                position.Menge,
                position.Gesamtnetto,
                TaxTypes.VAT,
                kategorie,
                position.SteuerProzent,
                null,
                null,
                position.Artikelnummer,
                "");
        }

        // ----- Steueraufschlüsselung -----
        foreach (var gruppe in beleg.Summen().Gruppen)
        {
            // Exemption text and code are set only for small-business, reverse-charge and EU
            // cases. In the standard case both are null, and the rate decides between Z and S.
            var (kategorie, befreiungstext) = Kategorie(beleg.Steuerfall, gruppe.Prozent);
            rechnung.AddApplicableTradeTax(
                gruppe.Netto,
                gruppe.Prozent,
                gruppe.Steuer,
                TaxTypes.VAT,
                kategorie,
                null,
                Befreiungscode(beleg.Steuerfall),
                befreiungstext);
        }

        // Header allowances, charges and the prepaid amount are all zero. The tax basis equals the
        // net sum, and the amount due equals the gross sum.
        rechnung.SetTotals(
            beleg.SummeNetto, 0, 0, beleg.SummeNetto, beleg.SummeSteuer, beleg.SummeBrutto, 0, beleg.SummeBrutto);

        // The stream is disposed on return; ToArray copies its contents first.
        using var buf = new MemoryStream();
        rechnung.Save(buf, ZUGFeRDVersion.Version23, profil, ZUGFeRDFormats.CII, null);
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
