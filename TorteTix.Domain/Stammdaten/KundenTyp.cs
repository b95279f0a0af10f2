/*
 * Tells a business customer apart from a private person.
 */
namespace TorteTix.Domain.Stammdaten;

public enum KundenTyp { Firma, Privatperson }
