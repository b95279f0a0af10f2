/*
 * Contract for creating, listing, pruning and queuing restores of backups, each tagged with a
 * Sicherungsanlass reason.
 */
namespace TorteTix.Application.Abstractions;

public interface IDatensicherung
{
	/// <summary>
	/// zielpfad may be omitted (null).
	/// </summary>
	Task<SicherungInfo> SichernAsync(Sicherungsanlass anlass, string? zielpfad = null, CancellationToken ct = default);

	IReadOnlyList<SicherungInfo> Auflisten();

	void Aufraeumen(int automatischeBehalten = 30);

	Task WiederherstellungVormerkenAsync(string sicherungsdatei, CancellationToken ct = default);
}

public enum Sicherungsanlass { Manuell, Beenden, VorUpdate, VorWiederherstellung }
