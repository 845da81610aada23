/*
 * Checks a pilot's spoken readback against the controller's parsed transmission and returns one
 * graded point per required item, plus one for the callsign. Pruefe normalises the spoken text
 * once with Bewertung.Kanonisch and maps each usable instruction to a ReadbackPhrase holding a
 * lookup keyword, a token sequence and display text. A phrase is right when its tokens occur
 * contiguously in the normalised readback. Otherwise GenannterWert uses the keyword to pull out
 * the value the pilot said for that item, marking it wrong, or missing if none is found. The
 * callsign is graded separately and appended after the instruction points.
 */
using System.Text.RegularExpressions;
using SolsaRen.Core.Academy;

namespace SolsaRen.Core;

/// <summary>
/// Prüft, was der Pilot vom Lotsen-Funkspruch zurückgemeldet hat.
/// </summary>
public static partial class ReadbackPruefung
{
    /// <summary>
    /// Anchored pattern for a frequency token of three digits, a dot and one to three digits, so
    /// "118.7" and "121.525" match but "1187" or "121.5255" do not.
    /// </summary>
    [GeneratedRegex(@"^\d{3}\.\d{1,3}$")]
    private static partial Regex FrequenzRegex();

    /// <summary>
    /// Anchored, so the whole token must be digits; used to accept a token as a spoken number.
    /// </summary>
    [GeneratedRegex(@"^\d+$")]
    private static partial Regex ZiffernRegex();

    /// <summary>Prüft den Funkspruch gegen seine Instruktionen — <c>null</c>, wenn nichts zu prüfen ist (Pilot leer
    /// oder ohne erkannte Rückmeldung).</summary>
    public static ReadbackErgebnis? Pruefe(ParsedTransmission lotse, string? gesprochen, FlightContext flug)
    {
        // Blank input yields no result rather than a result with every item missing.
        if (string.IsNullOrWhiteSpace(gesprochen))
            return null;
        // Normalised once and shared by every point check and the callsign check, so all
        // comparisons use the same token form.
        var kanonisch = Bewertung.Kanonisch(gesprochen);

        // Ordering by Position keeps points in the order they were given, and OfType drops the
        // null phrases for instructions that need no readback. DistinctBy keys on the space-joined
        // tokens, so two instructions with the same tokens give one point, and the earlier one by
        // position wins.
        var punkte = lotse.UsableInstructions.OrderBy(i => i.Position)
                          .Select(Anforderung)
                          .OfType<ReadbackPhrase>()
                          .DistinctBy(a => string.Join(' ', a.Tokens))
                          .Select(a => PruefePunkt(a, kanonisch))
                          .ToList();
        // Null when the flight has no usable callsign, which also keeps it out of the list.
        var rufzeichenPunkt = Rufzeichen(flug, kanonisch);

        // Nichts Gefordertes zurückgemeldet und kein richtiges Rufzeichen: nichts zu prüfen.
        if (!(punkte.Any(p => p.Status != PruefStatus.Fehlt) || rufzeichenPunkt?.Status == PruefStatus.Richtig) ||
            punkte.Count == 0 && rufzeichenPunkt is null)
            return null;
        // The callsign point always goes last, after all the instruction points.
        if (rufzeichenPunkt is not null)
            punkte.Add(rufzeichenPunkt);
        // Only the trimmed spoken text is stored, not the normalised tokens.
        return new ReadbackErgebnis(punkte, gesprochen.Trim());
    }

    /// <summary>Die Anforderung, die der Pilot zurückmelden muss — <c>null</c> für alles andere und für leere Angaben.</summary>
    private static ReadbackPhrase? Anforderung(AtcInstruction instr) => instr switch
    {
        ClimbInstruction c       => Hoehe(c.Level, c.IsFlightLevel),
        DescendInstruction d     => Hoehe(d.Level, d.IsFlightLevel),
        MaintainAltitudeInstruction m => Hoehe(m.Level, m.IsFlightLevel),
        HeadingInstruction h     => new ReadbackPhrase(Phrases.PatternStrings.aw(), [Phrases.PatternStrings.aw(), .. Bewertung.Kanonisch(h.Heading)], Phrases.PatternStrings.pF() + h.Heading),
        SpeedInstruction s       => new ReadbackPhrase(Phrases.PatternStrings.ax(), Bewertung.Kanonisch(s.Knots), s.Knots + Phrases.PatternStrings.pf()),
        SquawkInstruction s      => new ReadbackPhrase(Phrases.PatternStrings.aX(), Bewertung.Kanonisch(s.Code), Phrases.PatternStrings.ai() + s.Code),
        QnhInstruction q          => new ReadbackPhrase(Phrases.PatternStrings.u(), Bewertung.Kanonisch(q.Value), q.IsInchesOfMercury ? Phrases.PatternStrings.pg() + q.Value : Phrases.PatternStrings.pG() + q.Value),
        FrequencyChangeInstruction { Frequency.Length: > 0 } f => new ReadbackPhrase(Phrases.PatternStrings.oc(), Bewertung.Kanonisch(f.Frequency), f.Frequency),
        TakeoffClearanceInstruction { Runway.Length: > 0 } t  => Piste(t.Runway),
        LandingClearanceInstruction { Runway.Length: > 0 } l  => Piste(l.Runway),
        LineUpAndWaitInstruction { Runway.Length: > 0 } l     => Piste(l.Runway),
        CrossRunwayInstruction { Runway.Length: > 0 } c       => Piste(c.Runway),
        DirectToInstruction { Waypoint.Length: > 0 } d          => new ReadbackPhrase(Phrases.PatternStrings.pH(), Bewertung.Kanonisch(d.Waypoint), Phrases.PatternStrings.ph() + d.Waypoint),
        _                               => null
    };

    /// <summary>
    /// Das eigene Rufzeichen am Ende des Readbacks, in seiner gesprochenen Form: richtig, wenn es im Satz steht,
    /// sonst fehlt es — <c>null</c> ohne Rufzeichen im Flugkontext.
    /// </summary>
    private static PruefPunkt? Rufzeichen(FlightContext flug, IReadOnlyList<string> kanonisch)
    {
        // A blank SpokenCallsign falls back to the spoken form derived from the written callsign
        // by CallsignResolver.
        var gesprochen = string.IsNullOrWhiteSpace(flug.SpokenCallsign) ? CallsignResolver.ToSpoken(flug.Callsign) : flug.SpokenCallsign;
        var tokens = Bewertung.Kanonisch(gesprochen);
        // Guard needed because Erscheint reports an empty sequence as present, which would mark
        // the callsign right.
        if (tokens.Count == 0)
            return null;
        // Display prefers the written callsign, trimmed and upper-cased invariantly, and uses the
        // spoken form only when the written one is blank.
        var anzeige = string.IsNullOrWhiteSpace(flug.Callsign) ? flug.SpokenCallsign.Trim() : flug.Callsign.Trim().ToUpperInvariant();
        return new PruefPunkt(anzeige, null, Erscheint(kanonisch, tokens) ? PruefStatus.Richtig : PruefStatus.Fehlt);
    }

    /// <summary>Eine Höhe im Readback: als Flugfläche oder als Höhe in Fuß.</summary>
    private static ReadbackPhrase Hoehe(string level, bool isFlightLevel) =>
        isFlightLevel
            ? new ReadbackPhrase(Phrases.PatternStrings.aW(), [Phrases.PatternStrings.pI(), Phrases.PatternStrings.aW(), .. Bewertung.Kanonisch(level)], Phrases.PatternStrings.de() + level)
            : new ReadbackPhrase(Phrases.PatternStrings.oA(), Bewertung.Kanonisch(level), level + Phrases.PatternStrings.pi());

    /// <summary>Eine Bahnangabe im Readback.</summary>
    private static ReadbackPhrase Piste(string bahn) =>
        new ReadbackPhrase(Phrases.PatternStrings.T(), [Phrases.PatternStrings.T(), .. Bewertung.Kanonisch(bahn)], Phrases.PatternStrings.V() + bahn);

    /// <summary>Prüft eine Anforderung: richtig, wenn ihre Wortfolge im Satz steht; falsch, wenn zum selben Stichwort
    /// ein anderer Wert genannt wurde; sonst fehlt sie.</summary>
    private static PruefPunkt PruefePunkt(ReadbackPhrase anforderung, IReadOnlyList<string> kanonisch)
    {
        // The Count check matters because an empty token list would match at position zero in
        // Erscheint and be graded right.
        if (anforderung.Tokens.Count > 0 && Erscheint(kanonisch, anforderung.Tokens))
            return new PruefPunkt(anforderung.Display, null, PruefStatus.Richtig);

        // The keyword in Expected picks the extraction rule. A value found there turns the point
        // into wrong and records what the pilot said instead.
        var genannt = GenannterWert(anforderung.Expected, kanonisch);
        return genannt is not null
            ? new PruefPunkt(anforderung.Display, genannt, PruefStatus.Falsch)
            : new PruefPunkt(anforderung.Display, null, PruefStatus.Fehlt);
    }

    /// <summary>Prüft, ob der kanonische Satz die Folge zusammenhängend enthält.</summary>
    private static bool Erscheint(IReadOnlyList<string> satz, IReadOnlyList<string> sequenz)
    {
        // Tries each start where the sequence still fits. For a sentence [a,b,c,d] and sequence
        // [c,d], starts 0 to 2 are tried and start 2 matches. An empty sequence matches at start 0
        // even in an empty sentence.
        for (var start = 0; start + sequenz.Count <= satz.Count; start++)
        {
            var ok = true;
            // The ok condition stops the inner loop at the first mismatching token.
            for (var i = 0; i < sequenz.Count && ok; i++)
                ok = satz[start + i] == sequenz[i];
            if (ok)
                return true;
        }

        return false;
    }

    /// <summary>Der Wert, den der Pilot zur Art der Anforderung tatsächlich genannt hat — <c>null</c>, wenn keiner.</summary>
    private static string? GenannterWert(string art, IReadOnlyList<string> kanonisch)
    {
        // Returns the first occurrence of the word whose token abstand positions later is all
        // digits; the loop bound keeps that index inside the list.
        string? ZahlNach(string wort, int abstand = 1)
        {
            for (var i = 0; i + abstand < kanonisch.Count; i++)
            {
                if (kanonisch[i] == wort && ZiffernRegex().IsMatch(kanonisch[i + abstand]))
                    return kanonisch[i + abstand];
            }

            return null;
        }

        // Each branch mirrors the keyword set by Anforderung or Hoehe and rebuilds a display
        // string with the same prefix or suffix, so a wrong value reads like the expected one.
        if (art == Phrases.PatternStrings.aW())
            return ZahlNach(Phrases.PatternStrings.aW()) is { } stufe ? Phrases.PatternStrings.de() + stufe : null;
        // For this keyword the number is taken from before a following word rather than after the
        // keyword.
        if (art == Phrases.PatternStrings.oA())
            return ZahlVor(Phrases.PatternStrings.pJ(), kanonisch) is { } hoehe ? hoehe + Phrases.PatternStrings.pi() : null;
        if (art == Phrases.PatternStrings.aw())
            return ZahlNach(Phrases.PatternStrings.aw()) is { } kurs ? Phrases.PatternStrings.pF() + kurs : null;
        // Tries a number after the keyword first, then a number before a second word.
        if (art == Phrases.PatternStrings.ax())
            return (ZahlNach(Phrases.PatternStrings.ax()) ?? ZahlVor(Phrases.PatternStrings.ad(), kanonisch)) is { } fahrt ? fahrt + Phrases.PatternStrings.pf() : null;
        if (art == Phrases.PatternStrings.aX())
            return ZahlNach(Phrases.PatternStrings.aX()) is { } code ? Phrases.PatternStrings.ai() + code : null;
        // Either of two words is accepted before the number, and the result always uses the same
        // prefix, whichever unit the instruction had.
        if (art == Phrases.PatternStrings.u())
            return (ZahlNach(Phrases.PatternStrings.u()) ?? ZahlNach(Phrases.PatternStrings.U())) is { } druck ? Phrases.PatternStrings.pG() + druck : null;
        // Returns the first frequency-shaped token unchanged, with no prefix added.
        if (art == Phrases.PatternStrings.oc())
            return kanonisch.FirstOrDefault(wort => FrequenzRegex().IsMatch(wort));
        if (art == Phrases.PatternStrings.T())
            return Bahn(kanonisch);

        return null;
    }

    /// <summary>Die genannte Bahn samt Zusatz, falls einer folgt — <c>null</c>, wenn keine Bahn genannt wurde.</summary>
    private static string? Bahn(IReadOnlyList<string> kanonisch)
    {
        // Scans for the first keyword token followed by a digit token; later mentions are ignored.
        for (var i = 0; i + 1 < kanonisch.Count; i++)
        {
            if (kanonisch[i] != Phrases.PatternStrings.T() || !ZiffernRegex().IsMatch(kanonisch[i + 1]))
                continue;

            // An optional third token is appended with a separator only when it equals one of
            // three accepted suffix words, otherwise nothing is added.
            var seite = i + 2 < kanonisch.Count ? kanonisch[i + 2] : null;
            var zusatz = seite is not null &&
                         (seite == Phrases.PatternStrings.az() || seite == Phrases.PatternStrings.BA() || seite == Phrases.PatternStrings.Ba())
                ? Phrases.PatternStrings.Z() + seite
                : string.Empty;
            return Phrases.PatternStrings.V() + kanonisch[i + 1] + zusatz;
        }

        return null;
    }

    /// <summary>Die Zahl unmittelbar vor dem Wort — <c>null</c>, wenn keine.</summary>
    private static string? ZahlVor(string wort, IReadOnlyList<string> kanonisch)
    {
        // Starting at 1 guarantees a preceding token exists; a word at index 0 can never yield a
        // number.
        for (var i = 1; i < kanonisch.Count; i++)
        {
            if (kanonisch[i] == wort && ZiffernRegex().IsMatch(kanonisch[i - 1]))
                return kanonisch[i - 1];
        }

        return null;
    }

    /// <summary>
    /// Expected is the keyword that routes GenannterWert, Tokens is the contiguous sequence that
    /// must appear, and Display is the text shown in the result.
    /// </summary>
    private sealed record ReadbackPhrase(string Expected, IReadOnlyList<string> Tokens, string Display);
}

/// <summary>
/// Immutable plan data with the callsign, departure and arrival codes with their names, aircraft
/// type and the route as an ordered list.
/// </summary>
public sealed record SimbriefPlan(string Callsign, string Departure, string DepartureName, string Arrival, string ArrivalName, string AircraftType, IReadOnlyList<string> Route);
/// <summary>
/// Exception carrying only the given message, passed to the base constructor.
/// </summary>
public sealed class SimbriefFehler(string meldung) : Exception(meldung);
