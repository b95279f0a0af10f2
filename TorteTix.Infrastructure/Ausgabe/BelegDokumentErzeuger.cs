using TorteTix.Application.Abstractions;
using TorteTix.Application.Belege;
using TorteTix.Domain.Belege;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using s2industries.ZUGFeRD;

namespace TorteTix.Infrastructure.Ausgabe;

/// <summary>
/// Erzeugt das PDF eines Belegs und – für festgeschriebene Rechnungen und Rechnungskorrekturen – die E-Rechnung:
/// eingebettet ins PDF als <c>factur-x.xml</c> (Profil Comfort) und, wo möglich, als separate XRechnung.
/// Entwürfe und Angebote bekommen nur das PDF.
/// </summary>
internal sealed class BelegDokumentErzeuger : IBelegDokumentErzeuger
{
    static BelegDokumentErzeuger() => QuestPDF.Settings.License = LicenseType.Community;

    public ErzeugteDokumente Erzeugen(Beleg beleg, Absender absender, Gestaltung gestaltung, bool alsEntwurf)
    {
        var pdf = new BelegPdfDokument(beleg, absender, gestaltung, alsEntwurf).GeneratePdf();
        if (alsEntwurf || beleg.Art == Belegart.Angebot)
            return new ErzeugteDokumente(pdf, null);

        var xrechnung = ERechnungRegeln.XRechnungMoeglich(beleg, absender)
            ? ERechnungXml.Erzeugen(beleg, absender, Profile.XRechnung)
            : null;
        return new ErzeugteDokumente(MitEingebetteterERechnung(pdf, ERechnungXml.Erzeugen(beleg, absender, Profile.Comfort)), xrechnung);
    }

    /// <summary>
    /// Die XMP-Angaben, an denen ein Leser die Factur-X/ZUGFeRD-Rechnung erkennt (Profil Comfort = EN 16931),
    /// samt der PDF/A-Beschreibung ihres Erweiterungsschemas.
    /// </summary>
    private const string FacturXMetadaten = """
        <rdf:Description rdf:about="" xmlns:fx="urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#">
          <fx:DocumentType>INVOICE</fx:DocumentType>
          <fx:DocumentFileName>factur-x.xml</fx:DocumentFileName>
          <fx:Version>1.0</fx:Version>
          <fx:ConformanceLevel>EN 16931</fx:ConformanceLevel>
        </rdf:Description>
        <rdf:Description rdf:about="" xmlns:pdfaExtension="http://www.aiim.org/pdfa/ns/extension/"
          xmlns:pdfaSchema="http://www.aiim.org/pdfa/ns/schema#" xmlns:pdfaProperty="http://www.aiim.org/pdfa/ns/property#">
          <pdfaExtension:schemas>
            <rdf:Bag>
              <rdf:li rdf:parseType="Resource">
                <pdfaSchema:schema>Factur-X PDFA Extension Schema</pdfaSchema:schema>
                <pdfaSchema:namespaceURI>urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#</pdfaSchema:namespaceURI>
                <pdfaSchema:prefix>fx</pdfaSchema:prefix>
                <pdfaSchema:property>
                  <rdf:Seq>
                    <rdf:li rdf:parseType="Resource">
                      <pdfaProperty:name>DocumentFileName</pdfaProperty:name>
                      <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                      <pdfaProperty:category>external</pdfaProperty:category>
                      <pdfaProperty:description>Name der eingebetteten XML-Rechnung</pdfaProperty:description>
                    </rdf:li>
                    <rdf:li rdf:parseType="Resource">
                      <pdfaProperty:name>DocumentType</pdfaProperty:name>
                      <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                      <pdfaProperty:category>external</pdfaProperty:category>
                      <pdfaProperty:description>INVOICE</pdfaProperty:description>
                    </rdf:li>
                    <rdf:li rdf:parseType="Resource">
                      <pdfaProperty:name>Version</pdfaProperty:name>
                      <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                      <pdfaProperty:category>external</pdfaProperty:category>
                      <pdfaProperty:description>Version des Factur-X-XML-Schemas</pdfaProperty:description>
                    </rdf:li>
                    <rdf:li rdf:parseType="Resource">
                      <pdfaProperty:name>ConformanceLevel</pdfaProperty:name>
                      <pdfaProperty:valueType>Text</pdfaProperty:valueType>
                      <pdfaProperty:category>external</pdfaProperty:category>
                      <pdfaProperty:description>Profil der eingebetteten XML-Rechnung</pdfaProperty:description>
                    </rdf:li>
                  </rdf:Seq>
                </pdfaSchema:property>
              </rdf:li>
            </rdf:Bag>
          </pdfaExtension:schemas>
        </rdf:Description>
        """;

    /// <summary>
    /// Hängt das CII-XML als <c>factur-x.xml</c> (Beziehung „Alternative“) an das PDF an und erklärt es in den
    /// XMP-Metadaten als Factur-X-Rechnung.
    /// </summary>
    private static byte[] MitEingebetteterERechnung(byte[] pdf, byte[] xml)
    {
        var ordner = Directory.CreateTempSubdirectory("TorteTix-");
        try
        {
            var pdfPfad = Path.Combine(ordner.FullName, "beleg.pdf");
            var xmlPfad = Path.Combine(ordner.FullName, "factur-x.xml");
            var zielPfad = Path.Combine(ordner.FullName, "beleg-zugferd.pdf");
            File.WriteAllBytes(pdfPfad, pdf);
            File.WriteAllBytes(xmlPfad, xml);
            DocumentOperation.LoadFile(pdfPfad)
                .AddAttachment(new DocumentOperation.DocumentAttachment
                {
                    FilePath = xmlPfad,
                    AttachmentName = "factur-x.xml",
                    MimeType = "text/xml",
                    Description = "Factur-X/ZUGFeRD-Rechnung",
                    Relationship = DocumentOperation.DocumentAttachmentRelationship.Alternative,
                })
                .ExtendMetadata(FacturXMetadaten)
                .Save(zielPfad);
            return File.ReadAllBytes(zielPfad);
        }
        finally
        {
            ordner.Delete(recursive: true);
        }
    }
}
