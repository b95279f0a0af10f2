/*
 * A document is either still a draft or finalised (festgeschrieben).
 */
namespace TorteTix.Domain.Belege;

public enum Belegstatus { Entwurf, Festgeschrieben }
