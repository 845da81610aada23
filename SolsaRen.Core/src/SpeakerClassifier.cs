using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>Wer einen erkannten Absatz spricht — die Erkennung kennt weder Teilnehmer noch Rolle.</summary>
/// <remarks>Gezaehlt wird im ganzen Absatz: ueberwiegen Quittungen die Anweisungen, spricht der Pilot. Ohne
/// Treffer gilt ein an uns gerichteter Spruch als vom Lotsen, alles andere bleibt unbekannt.</remarks>
public static class SpeakerClassifier
{
    private static readonly Regex ControllerPattern = new(Zeichenfolgen.AnweisungMuster,
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex PilotPattern = new(Zeichenfolgen.QuittungMuster,
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static Speaker Classify(ParsedTransmission transmission)
    {
        // Both counts run over the whole normalized text, not per sentence.
        string text = transmission.NormalizedText;
        int controller = ControllerPattern.Matches(text).Count;
        // The pilot wins only with strictly more matches. On a tie with at least one match, the
        // controller wins.
        if (PilotPattern.Matches(text).Count > controller)
            return Speaker.Pilot;

        if (controller > 0)
            return Speaker.Controller;

        // With no pattern match at all, only addressing decides.
        return transmission.IsForUs ? Speaker.Controller : Speaker.Unknown;
    }
}
