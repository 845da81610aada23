/*
 * Lists the two product lines, STANDARD and ACADEMY, as enum values.
 */
namespace SolsaRen.Licensing;

/// <summary>Produktlinie.</summary>
public enum Produkt
{
    STANDARD,
    ACADEMY
}
