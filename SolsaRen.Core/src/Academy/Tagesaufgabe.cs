namespace SolsaRen.Core.Academy;

/// <summary>
/// Die tägliche Herausforderung. Aus Datum und Szenarien ergibt sich für jeden derselbe
/// Schritt.
/// </summary>
public static class Tagesaufgabe
{
    /// <summary>Die Aufgabe des Tages — ohne vorhandene Szenarien nichts.</summary>
    public static Aufgabe? Fuer(IReadOnlyList<Szenario> szenarien, DateOnly tag)
    {
        // Sorting by ICAO in ordinal order makes the flattened list identical regardless of input
        // order, so everyone gets the same step.
        var mogliche = szenarien
            .OrderBy(s => s.Icao, StringComparer.Ordinal)
            .SelectMany(s => s.Phases.SelectMany(p => p.Steps.Select((_, i) => (Szenario: s, Phase: p, Schritt: i))))
            .ToList();
        if (mogliche.Count == 0)
            return null;

        // The date is packed as a decimal number, for example 20240315. It is multiplied as a
        // long, then truncated to 32 bits before the modulo, which scatters nearby days.
        var saat = tag.Year * 10000 + tag.Month * 100 + tag.Day;
        var treffer = mogliche[(int)((uint)(saat * 2654435761L) % (uint)mogliche.Count)];
        return new Aufgabe(treffer.Szenario, treffer.Phase, treffer.Schritt, saat);
    }

    /// <summary>Der heutige Schritt.</summary>
    public sealed record Aufgabe(Szenario Szenario, Phase Phase, int Schritt, int Saat);
}
