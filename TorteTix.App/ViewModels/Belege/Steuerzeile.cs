namespace TorteTix.App.ViewModels.Belege;

/// <summary>Eine Steuerzeile unter den Positionen, z. B. „zzgl. 19 % USt auf 100,00 €“.</summary>
public sealed record Steuerzeile(string Text, decimal Betrag);
