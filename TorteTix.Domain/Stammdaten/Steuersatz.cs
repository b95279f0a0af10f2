/*
 * Tax rate class: standard rate, reduced rate or tax-exempt.
 */
namespace TorteTix.Domain.Stammdaten;

public enum Steuersatz { Regelsatz, Ermaessigt, Steuerfrei }
