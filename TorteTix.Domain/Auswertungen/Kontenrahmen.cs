/*
 * Names the two German standard charts of accounts, SKR03 and SKR04.
 */
namespace TorteTix.Domain.Auswertungen;

public enum Kontenrahmen { Skr03, Skr04 }
