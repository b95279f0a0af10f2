/*
 * Adapts the shared document page to quotes: only quotes are listed and created, the list filters
 * compare each entry's status text, and the page supplies its own German captions. When the base
 * class asks to show an invoice, the invoice id is handed to the invoices view model and the app
 * then switches to the invoices page.
 */
using TorteTix.Application.Belege;
using TorteTix.App.Services;
using TorteTix.App.Views.Pages;
using TorteTix.Domain.Belege;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>Angebote.</summary>
public sealed class AngeboteViewModel : BelegeViewModel
{
    private readonly RechnungenViewModel rechnungen;
    private readonly Navigator navigator;

    /// <summary>Die Filter der Belegliste.</summary>
    public override IReadOnlyList<Belegfilter> Filteroptionen { get; } =
    [
        new("Alle Angebote", _ => true),
        new("Entwürfe", e => e.StatusText == "Entwurf"),
        new("Offen", e => e.StatusText == "Offen"),
        new("Angenommen", e => e.StatusText == "Angenommen"),
        new("Abgelehnt", e => e.StatusText == "Abgelehnt"),
    ];

    /// <summary>
    /// Only quotes are listed here, whereas the invoices page also lists invoice corrections.
    /// </summary>
    protected override IReadOnlyCollection<Belegart> Arten { get; } = [Belegart.Angebot];

    /// <inheritdoc />
    public AngeboteViewModel(BelegeDienste dienste, RechnungenViewModel rechnungen, Navigator navigator) : base(dienste)
    {
        this.rechnungen = rechnungen;
        this.navigator = navigator;
    }

    /// <inheritdoc />
    protected override Belegart NeueArt => Belegart.Angebot;

    public override string Ueberschrift => "Angebote";

    public override string NeuText => "Neues Angebot";

    public override string FestschreibenText => "Abschließen";

    public override string LeerText => "Wählen Sie links ein Angebot aus oder erstellen Sie ein neues.";

    /// <inheritdoc />
    protected override void RechnungAnzeigen(int rechnungId)
    {
        // The id is handed over before navigating, so the invoices view model already holds it
        // when its page is shown.
        rechnungen.BeimAnzeigenOeffnen(rechnungId);
        navigator.Gehe<RechnungenPage>();
    }
}
