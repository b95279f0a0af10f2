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

    /// <summary>Hängt das CII-XML als <c>factur-x.xml</c> (Beziehung „Alternative“) an das PDF an.</summary>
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
                .Save(zielPfad);
            return File.ReadAllBytes(zielPfad);
        }
        finally
        {
            ordner.Delete(recursive: true);
        }
    }
}
