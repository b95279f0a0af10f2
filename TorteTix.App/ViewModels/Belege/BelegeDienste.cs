using TorteTix.Application.Belege;
using TorteTix.Application.Stammdaten;
using TorteTix.Application.Versand;
using TorteTix.Application.Zahlungen;
using TorteTix.App.Services;

namespace TorteTix.App.ViewModels.Belege;

/// <summary>Die Dienste, die Rechnungs- und Angebotsseite gleichermaßen brauchen.</summary>
public sealed record BelegeDienste(
    BelegService Belege,
    KundenService Kunden,
    ArtikelService Artikel,
    FirmenprofilService Firmenprofil,
    DokumentService Dokumente,
    VersandService Versand,
    ZahlungService Zahlungen,
    Sprungziele Sprungziele,
    Navigator Navigator,
    IDialogService Dialog);
