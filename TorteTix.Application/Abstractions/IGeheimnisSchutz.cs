/*
 * Two-way string contract: Schuetzen protects plain text, Entschuetzen takes the protected form
 * back.
 */
namespace TorteTix.Application.Abstractions;

public interface IGeheimnisSchutz
{
	string Schuetzen(string klartext);
	string Entschuetzen(string geschuetzt);
}
