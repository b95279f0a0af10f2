using TorteTix.Domain.Belege;

namespace TorteTix.Application.Versand;

/// <summary>Eine Textvorlage – die hinterlegte, sonst die eingebaute Standardfassung.</summary>
public sealed record TextvorlageDaten(Belegart Belegart, string Betreff, string Text);
