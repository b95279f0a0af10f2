using CommunityToolkit.Mvvm.ComponentModel;
using TorteTix.Domain.Belege;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>
/// Eine Belegposition im Editor, gespiegelt aus der
/// <see cref="BelegPosition"/>. Meldet Änderungen an Menge, Preis,
/// Nachlass und Steuersatz.
/// </summary>
public partial class PositionViewModel : ObservableObject
{
    private readonly Action _geaendert;

    /// <summary>
    /// Übernimmt die Werte der Entität.
    /// </summary>
    public PositionViewModel(BelegPosition entitaet, Action geaendert)
    {
        // The entity is kept so that Uebertragen can write the edited values back into the same
        // object later.
        Entitaet = entitaet;
        _geaendert = geaendert;

        // The callback is stored before the properties are set, so their change hooks can call it
        // while the values are copied from the entity.
        Bezeichnung = entitaet.Bezeichnung;
        Beschreibung = entitaet.Beschreibung;
        Menge = entitaet.Menge;
        EinheitCode = entitaet.EinheitCode;
        Einzelpreis = entitaet.Einzelpreis;
        RabattProzent = entitaet.RabattProzent;
        Steuersatz = entitaet.Steuersatz;
    }

    /// <summary>Die zugrunde liegende <see cref="BelegPosition"/>.</summary>
    public BelegPosition Entitaet { get; }

    /// <summary>Die laufende Nummer.</summary>
    [ObservableProperty]
    public partial int Nr { get; set; }

    /// <summary>Die Artikelbezeichnung.</summary>
    [ObservableProperty]
    public partial string Bezeichnung { get; set; }

    /// <summary>Eine weitere Zeile zur Bezeichnung.</summary>
    [ObservableProperty]
    public partial string Beschreibung { get; set; }

    /// <summary>Die Menge.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Gesamt))]
    public partial decimal Menge { get; set; }

    /// <summary>Der Code der Einheit.</summary>
    [ObservableProperty]
    public partial string EinheitCode { get; set; }

    /// <summary>Der Einzelpreis.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Gesamt))]
    public partial decimal Einzelpreis { get; set; }

    /// <summary>Der Nachlass in Prozent.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Gesamt))]
    public partial decimal RabattProzent { get; set; }

    /// <summary>Der Steuersatz.</summary>
    [ObservableProperty]
    public partial Steuersatz Steuersatz { get; set; }

    /// <summary>Das Positionsnetto nach dem Nachlass.</summary>
    public decimal Gesamt => Belegrechnung.Positionsnetto(Menge, Einzelpreis, RabattProzent);

    /// <summary>Die Werte, aus denen Positionsbetrag und MwSt stammen.</summary>
    public Positionswerte Werte => new(Menge, Einzelpreis, RabattProzent, Steuersatz);

    /// <summary>Schreibt die Darstellungsfelder in die Entität zurück.</summary>
    public void Uebertragen()
    {
        // The running number is written into Position here, because Nr is only set from outside
        // and never read from the entity.
        Entitaet.Position = Nr;
        Entitaet.Bezeichnung = Bezeichnung;
        // Eine leere Beschreibung wird als null gespeichert.
        Entitaet.Beschreibung = string.IsNullOrWhiteSpace(Beschreibung) ? null : Beschreibung;
        // Only the fields shown in the editor are copied back. Any other state on the entity stays
        // as it is.
        Entitaet.Menge = Menge;
        Entitaet.EinheitCode = EinheitCode;
        Entitaet.Einzelpreis = Einzelpreis;
        Entitaet.RabattProzent = RabattProzent;
        Entitaet.Steuersatz = Steuersatz;
    }

    /// <inheritdoc />
    partial void OnMengeChanged(decimal value) => _geaendert();

    /// <inheritdoc />
    partial void OnEinzelpreisChanged(decimal value) => _geaendert();

    /// <inheritdoc />
    partial void OnRabattProzentChanged(decimal value) => _geaendert();

    /// <inheritdoc />
    partial void OnSteuersatzChanged(Steuersatz value) => _geaendert();
}
