namespace TorteTix.Application.Abstractions;

/// <summary>Die erzeugten Dateien eines Belegs.</summary>
public sealed record ErzeugteDokumente(byte[] Pdf, byte[]? XRechnung);
