using TorteTix.Application.Belege;
using TorteTix.App.Views.Pages;
using TorteTix.Domain.Belege;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>Ausgangsrechnungen und ihre Korrekturen.</summary>
public sealed class RechnungenViewModel : BelegeViewModel
{
    /// <summary>Die Filter der Belegliste.</summary>
    public override IReadOnlyList<Belegfilter> Filteroptionen { get; } =
    [
        new("Alle Rechnungen", _ => true),
        new("Entwürfe", e => e.StatusText == "Entwurf"),
        new("Offen (inkl. überfällig)", e => e.StatusText is "Offen" or "Teilbezahlt" or "Überfällig"),
        new("Überfällig", e => e.StatusText == "Überfällig"),
        new("Bezahlt", e => e.StatusText == "Bezahlt"),
        new("Storniert / Korrekturen", e => e.StatusText is "Storniert" or "Korrektur"),
    ];

    /// <summary>
    /// Both invoices and their corrections belong on this page, so corrections appear in the same list
    /// as the invoices they refer to.
    /// </summary>
    protected override IReadOnlyCollection<Belegart> Arten { get; } = [Belegart.Rechnung, Belegart.Rechnungskorrektur];

    /// <inheritdoc />
    public RechnungenViewModel(BelegeDienste dienste) : base(dienste)
    {
    }

    /// <inheritdoc />
    protected override Belegart NeueArt => Belegart.Rechnung;

    /// <summary>
    /// This is the page heading, and it is shared with the base view model's layout.
    /// </summary>
    public override string Ueberschrift => "Rechnungen";

    public override string NeuText => "Neue Rechnung";

    /// <summary>
    /// Finalising an invoice is labelled "Festschreiben", while the quote page uses "Abschließen"
    /// for the same action.
    /// </summary>
    public override string FestschreibenText => "Festschreiben";

    public override string LeerText => "Wählen Sie links eine Rechnung aus oder schreiben Sie eine neue.";
}
