namespace SolsaRen.Core;

/// <summary>Trennzeichen der Sprechfunktexte.</summary>
public static class FunkPhrasen
{
    /// <summary>Trenner zwischen den Stücken eines Readbacks.</summary>
    public static string KommaInnere() => ", ";
}
