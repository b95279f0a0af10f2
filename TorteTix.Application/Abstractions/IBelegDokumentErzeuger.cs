/*
 * Contract for turning a Beleg, sender and layout into generated documents, optionally as a draft.
 */
using TorteTix.Domain.Belege;

namespace TorteTix.Application.Abstractions;

public interface IBelegDokumentErzeuger
{
	ErzeugteDokumente Erzeugen(Beleg beleg, Absender absender, Gestaltung gestaltung, bool alsEntwurf);
}
