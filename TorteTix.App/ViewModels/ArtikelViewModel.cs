/*
 * Connects the article master data to the shared list view model. Each hook for search, new, edit
 * and delete is forwarded to ArtikelService with `default` as the last argument. The constructor
 * also prepares the unit list and one labelled choice per Steuersatz value for the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorteTix.Application.Common;
using TorteTix.Application.Stammdaten;
using TorteTix.App.Services;
using TorteTix.Domain.Stammdaten;

namespace TorteTix.App.ViewModels;

/// <summary>
/// ViewModel des Artikelstamms.
/// </summary>
public class ArtikelViewModel : StammdatenListeViewModel<ArtikelListenEintrag, Artikel>
{
    private readonly ArtikelService _artikel;

    public ArtikelViewModel(ArtikelService artikel, IDialogService dialog) : base(dialog)
    {
        _artikel = artikel;
        Einheiten = TorteTix.Domain.Stammdaten.Einheiten.Alle;
        // Builds one option per enum value, in the order Enum.GetValues returns them, so a new
        // Steuersatz member shows up with its Bezeichnung() text.
        Steuersaetze = [.. Enum.GetValues<Steuersatz>()
            .Select(s => new Auswahloption<Steuersatz>(s, s.Bezeichnung()))];
    }

    public IReadOnlyList<Einheit> Einheiten { get; }

    public IReadOnlyList<Auswahloption<Steuersatz>> Steuersaetze { get; }

    protected override string Bezeichnung => "Artikel";

    protected override Task<IReadOnlyList<ArtikelListenEintrag>> SuchenAsync(string suchtext)
        => _artikel.SuchenAsync(suchtext, default);

    protected override Task<Bearbeitung<Artikel>> NeuAsync()
        => _artikel.NeuAsync(default);

    protected override Task<Bearbeitung<Artikel>?> BearbeitenAsync(int id)
        => _artikel.BearbeitenAsync(id, default);

    protected override Task LoeschenAsync(int id)
        => _artikel.LoeschenAsync(id, default);

    protected override int IdVon(ArtikelListenEintrag eintrag) => eintrag.Id;

    protected override string NameVon(Artikel artikel) => artikel.Bezeichnung;
}
