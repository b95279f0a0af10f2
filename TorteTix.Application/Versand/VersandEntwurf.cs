namespace TorteTix.Application.Versand;

/// <summary>
/// Der Inhalt einer Mail, wie ihn der Entwurfs-Dialog vor dem Senden hält.
/// </summary>
public sealed record VersandEntwurf(
    string An,
    string Betreff,
    string Text,
    IReadOnlyList<string> Anhaenge);
