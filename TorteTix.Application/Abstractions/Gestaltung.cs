namespace TorteTix.Application.Abstractions;

/// <summary>Das eingelesene Layout-Paket einer Layout-Datei (Akzentfarbe und Logo).</summary>
public sealed record Gestaltung(byte[]? Logo, string? Akzentfarbe);
