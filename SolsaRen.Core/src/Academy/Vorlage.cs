using System.Text.RegularExpressions;

namespace SolsaRen.Core.Academy;

/// <summary>
/// Arbeitet eine Sprechvorlage wie
/// <c>"Landung {Rufzeichen}, Piste {Piste}"</c> auf Basis der als
/// richtig angenommenen Belegung.
/// </summary>
public static partial class Vorlage
{
    /// <summary>
    /// Only letters, digits, underscore and dot are allowed inside the braces, so "{ Piste }" or an
    /// empty "{}" stays plain text.
    /// </summary>
    [GeneratedRegex("\\{([A-Za-z0-9_.]+)\\}")]
    private static partial Regex PlatzhalterRegex();

    /// <summary>
    /// Alle in der Vorlage vorkommenden Platzhalter in Reihenfolge ihres
    /// Auftretens, mehrfach vorkommende auch mehrfach.
    /// </summary>
    public static IEnumerable<string> Platzhalter(string vorlage) =>
        PlatzhalterRegex().Matches(vorlage)
            .Select(m => m.Groups[1].Value);

    /// <summary>
    /// Zerlegt die Vorlage in Text- und Platzhalterteile. Die
    /// Aneinanderreihung der Textteile ergibt, zusammen mit den
    /// aufgelösten Platzhaltern, genau den Satz.
    /// </summary>
    public static IReadOnlyList<VorlagenTeil> Teile(string vorlage)
    {
        List<VorlagenTeil> teile = new List<VorlagenTeil>();
        int ende = 0;
        foreach (Match treffer in PlatzhalterRegex().Matches(vorlage))
        {
            // Adjacent placeholders or one at the very start leave no text between them, so no
            // empty text part is added.
            if (treffer.Index > ende)
                teile.Add(new VorlagenTeil(vorlage.Substring(ende, treffer.Index - ende), null));
            // The part keeps the braces as its text and the bare name separately, so a null
            // placeholder marks plain text.
            teile.Add(new VorlagenTeil(treffer.Value, treffer.Groups[1].Value));
            ende = treffer.Index + treffer.Length;
        }
        // An empty template yields an empty list; trailing text after the last placeholder is
        // added here.
        if (ende < vorlage.Length)
            teile.Add(new VorlagenTeil(vorlage.Substring(ende), null));
        return teile;
    }

    /// <summary>Satz mit den Werten in Schreibform, etwa zur Anzeige.</summary>
    public static string Anzeige(string vorlage, Belegung belegung) =>
        string.Concat(Teile(vorlage).Select(t =>
            t.Platzhalter is null ? t.Text : belegung[t.Platzhalter].Anzeige));

    /// <summary>Satz mit den Werten, wie zu sprechen.</summary>
    public static string Gesprochen(string vorlage, Belegung belegung) =>
        string.Concat(Teile(vorlage).Select(t =>
            t.Platzhalter is null ? t.Text : belegung[t.Platzhalter].Gesprochen));
}
