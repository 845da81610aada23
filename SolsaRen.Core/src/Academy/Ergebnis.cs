namespace SolsaRen.Core.Academy;

/// <summary>Einzelwort mit Kennzeichnung, für die Darstellung des Vergleichs.</summary>
public sealed record DiffWort(string Text, DiffArt Art);

/// <summary>
/// Ergebnis einer Auswertung, Anteile in Prozent.
/// </summary>
/// <param name="Vollstaendigkeit">Anteil der Soll-Wörter, die in der Eingabe vorkommen.</param>
/// <param name="Phraseologie">Anteil der Eingabe-Wörter, die dem Soll entsprechen.</param>
/// <param name="Reihenfolge">Anteil für die Reihenfolge der Wörter.</param>
/// <param name="Werte">Anteil der Werte-Platzhalter, die in der Eingabe enthalten sind.</param>
public sealed record Ergebnis(
    int Vollstaendigkeit,
    int Phraseologie,
    int Reihenfolge,
    int Werte,
    IReadOnlyList<DiffWort> Vergleich,
    string Tipp,
    string Erkannt)
{
    /// <summary>
    /// Gesamtwertung als Mittelwert aller Anteile, ab <see cref="Bestanden"/> Prozent ist die Aufgabe als gelöst gewertet.
    /// </summary>
    public int Gesamt => (int)Math.Round((Vollstaendigkeit + Phraseologie + Reihenfolge + Werte) / 4.0);

    /// <summary>
    /// Grenze der Gesamtwertung, ab der eine Aufgabe als gelöst gilt.
    /// </summary>
    public const int Bestanden = 80;

    /// <summary>Bestanden ab <see cref="Bestanden"/> Prozent Gesamtwertung.</summary>
    public bool IstBestanden => Gesamt >= Bestanden;
}
