namespace SolsaRen.Core;

/// <summary>Ergebnis eines einzelnen Prüfpunkts.</summary>
/// <param name="Soll">Soll-Wert.</param>
/// <param name="Gesagt">Tatsächlich erkannter Wert.</param>
/// <param name="Status">Prüfstatus.</param>
public sealed record PruefPunkt(string Soll, string? Gesagt, PruefStatus Status);

/// <summary>Gesamtergebnis von Readback und Anweisung.</summary>
/// <param name="Punkte">Einzelprüfungen.</param>
/// <param name="Gehoert">Erkannter Funktext.</param>
public sealed record ReadbackErgebnis(IReadOnlyList<PruefPunkt> Punkte, string Gehoert)
{
    /// <summary>Wahr, wenn alle Prüfungen richtig sind.</summary>
    public bool IstKorrekt => Punkte.Count > 0 && Punkte.All(punkt => punkt.Status == PruefStatus.Richtig);

    /// <summary>Wahr, wenn eine zugeordnete Aussage falsch ist.</summary>
    public bool HatFalschenWert => Punkte.Any(punkt => punkt.Status == PruefStatus.Falsch);

    /// <summary>Anteil der richtigen Prüfungen in Prozent.</summary>
    public int Prozent => (Punkte.Count == 0) ? 0 : (int)Math.Round(100.0 * Punkte.Count(punkt => punkt.Status == PruefStatus.Richtig) / Punkte.Count);

    /// <summary>
    /// Bildet eine für die UI nutzbare Ergebnismeldung.
    /// </summary>
    public string Meldung(Language sprache)
    {
        // A result with no check items is never correct, so it falls through to the later
        // messages.
        if (IstKorrekt)
        {
            return Texts.Pick(sprache, Phrases.PatternStrings.PY(), Phrases.PatternStrings.Py());
        }

        // A wrong value outranks missing items. Only the first wrong item is reported, showing
        // what was said against what was expected.
        PruefPunkt? ersterFehler = Punkte.FirstOrDefault(punkt => punkt.Status == PruefStatus.Falsch);
        if (ersterFehler != null)
        {
            // The two texts are the variants for the two languages that Texts.Pick chooses
            // between.
            return Texts.Pick(sprache, Phrases.PatternStrings.PZ() + ersterFehler.Gesagt + Phrases.PatternStrings.Pz() + ersterFehler.Soll, Phrases.PatternStrings.pA() + ersterFehler.Gesagt + Phrases.PatternStrings.pa() + ersterFehler.Soll);
        }

        // This point is reached only when nothing is wrong, so every non-correct item here is
        // missing. With no items at all, the message has an empty list.
        string text = string.Join(Phrases.PatternStrings.dA(), Punkte.Where(punkt => punkt.Status == PruefStatus.Fehlt).Select(punkt => punkt.Soll));
        return Texts.Pick(sprache, Phrases.PatternStrings.pB() + text, Phrases.PatternStrings.pb() + text);
    }
}
