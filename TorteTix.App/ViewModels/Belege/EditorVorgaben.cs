namespace TorteTix.App.ViewModels.Belege;

/// <summary>Die Vorgaben aus dem Firmenprofil, mit denen der Editor einen Kunden übernimmt.</summary>
public sealed record EditorVorgaben(bool IstKleinunternehmer, int StandardZahlungszielTage);
