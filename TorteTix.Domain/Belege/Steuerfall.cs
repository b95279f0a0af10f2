/*
 * Tax case of a document; Umsatzsteuerauswertung.Kategorie maps every case except Regelbesteuerung
 * straight to a return category and sorts Regelbesteuerung by rate.
 */
namespace TorteTix.Domain.Belege;

public enum Steuerfall { Regelbesteuerung, Kleinunternehmer, ReverseCharge, InnergemeinschaftlicheLieferung }
