/*
 * Scores a spoken readback against a template filled from a Belegung. Bewerte splits the template
 * into parts and turns each part and the recognized text into comparable tokens through Kanonisch.
 * It then places each part with BesteStelle, searching onward from the end of the last complete
 * match. From those placements it derives completeness, word order, value coverage and phraseology
 * minus filler penalties. Vergleiche builds the word diff and Tipp picks a single hint. The static
 * tables are read-only lookups shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Phrases;

namespace SolsaRen.Core.Academy;

/// <summary>
/// Bewertet ein Readback gegen die Vorlage: Zahlen kanonisch, Synonyme,
/// Platzhalter aus der Belegung, Wortreihenfolge weich. Fuellwoerter kosten
/// Punkte, die Wort-Diagnose nennt den wichtigsten Fehler.
/// </summary>
public static partial class Bewertung
{
    /// <summary>
    /// Splits a token made of digits followed by lowercase letters into the number and the trailing
    /// letters, for example "27l" into "27" and "l".
    /// </summary>
    [GeneratedRegex("^(\\d+)([a-z]+)$")]
    private static partial Regex ZahlDannBuchstaben();

    /// <summary>
    /// The reverse shape, letters followed by digits, for example "ab12".
    /// </summary>
    [GeneratedRegex("^([a-z]+)(\\d+)$")]
    private static partial Regex BuchstabenDannZahl();

    /// <summary>
    /// Each token from this set that appears in the recognized text but not in the template costs
    /// ten phraseology points in Bewerte.
    /// </summary>
    private static readonly HashSet<string> _fuellwoerter = new(StringComparer.Ordinal)
    {
        PatternStrings.qg(), PatternStrings.qH(), PatternStrings.qh(), PatternStrings.qI(), PatternStrings.qi(), PatternStrings.qJ(),
        PatternStrings.qj(), PatternStrings.qK(), PatternStrings.qk(), PatternStrings.qL(), PatternStrings.ql(), PatternStrings.qM()
    };

    /// <summary>
    /// Kanonisch emits the mapped tokens in place of the key, on both sides of the comparison;
    /// several keys share targets, so different spoken forms collapse to the same tokens.
    /// </summary>
    private static readonly Dictionary<string, string[]> _aliase = new(StringComparer.Ordinal)
    {
        [PatternStrings.qm()] = new[] { PatternStrings.qN(), PatternStrings.qn() },
        [PatternStrings.BB()] = new[] { PatternStrings.Ba() },
        [PatternStrings.qO()] = new[] { PatternStrings.qo(), PatternStrings.qP() },
        [PatternStrings.qp()] = new[] { PatternStrings.qQ(), PatternStrings.qq() },
        [PatternStrings.qR()] = new[] { PatternStrings.qr(), PatternStrings.qP() },
        [PatternStrings.qS()] = new[] { PatternStrings.qs(), PatternStrings.Pv() },
        [PatternStrings.aY()] = new[] { PatternStrings.pI(), PatternStrings.aW() },
        [PatternStrings.qT()] = new[] { PatternStrings.pJ() },
        [PatternStrings.qt()] = new[] { PatternStrings.ad() },
        [PatternStrings.qU()] = new[] { PatternStrings.ad() }
    };

    public static Ergebnis Bewerte(string readbackVorlage, Belegung belegung, string erkannt)
    {
        // Parts whose tokens come out empty, such as punctuation between two placeholders, are
        // dropped by the Where below and so lower no percentage.
        var teile = Vorlage.Teile(readbackVorlage)
            .Select(vorlagenTeil =>
            {
                var platzhalter = vorlagenTeil.Platzhalter;
                if (platzhalter == null)
                {
                    // The trimmed text is kept only for hints, so they show the bare phrase.
                    return new AnswerPart(Kanonisch(vorlagenTeil.Text), false,
                        vorlagenTeil.Text.Trim(' ', ',', '.'));
                }

                // A placeholder is scored from its spoken form but shown by its display form. It
                // counts as a value part when the Belegung marks it so or when its name equals
                // that one fixed key.
                return new AnswerPart(Kanonisch(belegung[platzhalter].Gesprochen),
                    belegung[platzhalter].IstWert || platzhalter == PatternStrings.Oy(),
                    belegung[platzhalter].Anzeige);
            })
            .Where(teil => teil.Tokens.Count > 0)
            .ToList();
        // Flattened template tokens, used for the diff and to exempt template words from the
        // filler penalty.
        var vorlage = teile.SelectMany(teil => teil.Tokens).ToList();
        var erkannteTokens = Kanonisch(erkannt);
        var treffer = new List<MatchScore>();
        int begin = 0;

        foreach (var t in teile)
        {
            var gefunden = BesteStelle(t.Tokens, erkannteTokens, begin);
            treffer.Add(gefunden);
            // Only a complete match moves the search start, so a partial find does not push later
            // parts past words they could still match.
            if (gefunden.IsCertain)
                begin = gefunden.Position + t.Tokens.Count;
        }

        // A part counts as present when at least half its tokens fit at its best position; three
        // of four parts give 75.
        int vollstaendig = Prozent(treffer.Count(w => w.Score >= 0.5), teile.Count);

        var positionen = treffer
            .Where(w => w.Score >= 0.5)
            .Select(w => w.Position)
            .ToList();
        // Positions 0, 5, 2, 7 give a longest increasing run of 3 out of 4, so order scores 75;
        // with zero or one found part it is 100.
        int reihenfolge = positionen.Count <= 1 ? 100 : Prozent(LaengsteSteigendeFolge(positionen), positionen.Count);

        // treffer holds one entry per part in the same order, so the index pairs each part with
        // its own match.
        var wert = teile
            .Select((t, i) => (t, treffer[i]))
            .Where(o => o.Item1.IsFilled)
            .ToList();
        var sicher = wert.Count(x => x.Item2.IsCertain);
        int wertPruef = wert.Count == 0 ? 100 : Prozent(sicher, wert.Count);

        var diff = Vergleiche(vorlage, erkannteTokens);
        var worte = teile.Where(t => !t.IsFilled)
            .SelectMany(t => t.Tokens).ToList();

        // Each template word removes one recognized occurrence from this copy, so a word needed
        // twice but said once counts once.
        var rest = new List<string>(erkannteTokens);
        var gesagt = worte.Count(f => rest.Remove(f));
        var fuellwoerter = erkannteTokens.Count(f => _fuellwoerter.Contains(f) && !vorlage.Contains(f));
        // Example: 8 of 10 literal words said and one filler give 80 − 10 = 70; the result never
        // drops below 0.
        int phraseologie = Math.Max(0,
            (worte.Count == 0 ? 100 : Prozent(gesagt, worte.Count))
            - fuellwoerter * 10);
        var hinweis = Tipp(teile, treffer, reihenfolge, fuellwoerter, erkannteTokens.Count == 0);
        return new Ergebnis(vollstaendig, phraseologie, reihenfolge, wertPruef,
            diff, hinweis, erkannt);
    }

    /// <summary>
    /// Zerlegt den Text in kanonische Tokens, damit Ziffern, Buchstaben und
    /// Synonyme auf beiden Seiten in derselben Form verglichen werden.
    /// </summary>
    public static IReadOnlyList<string> Kanonisch(string text)
    {
        var tokens = new List<string>();
        // Rules apply in order: alias, digits then letters, the special letters-then-digits key,
        // short letters then digits, and finally number normalization or the token unchanged.
        foreach (var token in RadioTextNormalizer.Tokenize(text))
        {
            if (_aliase.TryGetValue(token, out var varianten))
            {
                tokens.AddRange(varianten);
                continue;
            }

            var eingebettet = ZahlDannBuchstaben().Match(token);
            if (eingebettet.Success)
            {
                tokens.Add(KanonischeZahl(eingebettet.Groups[1].Value));
                tokens.AddRange(Kanonisch(eingebettet.Groups[2].Value, true));
                continue;
            }

            var isoliert = BuchstabenDannZahl().Match(token);
            // Letters-then-digits only take this branch when the letters equal that one alias key;
            // otherwise the general rule below uses the same match.
            if (isoliert.Success && isoliert.Groups[1].Value == PatternStrings.aY())
            {
                tokens.AddRange(
                [
                    PatternStrings.pI(),
                    PatternStrings.aW(),
                    KanonischeZahl(isoliert.Groups[2].Value)
                ]);
                continue;
            }

            // Prefixes of up to two letters are spelled letter by letter before the number; longer
            // prefixes leave the whole token as it is. A digit-leading token such as "007" becomes
            // "7".
            if (isoliert.Success && isoliert.Groups[1].Value.Length <= 2)
            {
                tokens.AddRange(Kanonisch(isoliert.Groups[1].Value, false));
                tokens.Add(KanonischeZahl(isoliert.Groups[2].Value));
            }
            else
                tokens.Add(char.IsAsciiDigit(token[0]) ? KanonischeZahl(token) : token);
        }

        return tokens;
    }

    /// <summary>
    /// The flag is set only for letters that follow digits; there a lone c, l or r maps to one
    /// fixed token each, while every other input is spelled through NatoAlphabet in lowercase.
    /// </summary>
    private static IEnumerable<string> Kanonisch(string wert, bool buchstabentyp)
    {
        if (buchstabentyp && wert.Length == 1 && wert[0] is 'c' or 'l' or 'r')
        {
            yield return wert[0] switch
            {
                'l' => PatternStrings.az(),
                'r' => PatternStrings.BA(),
                _ => PatternStrings.Ba()
            };
            yield break;
        }

        foreach (char buchstabe in wert)
            yield return NatoAlphabet.ToWord(char.ToUpperInvariant(buchstabe)).ToLowerInvariant();
    }

    private static string KanonischeZahl(string wert)
    {
        // "0120.500" yields "120", then PatternStrings.Bu(), then "5". An integer part made only
        // of zeros becomes PatternStrings.C(), and an empty fraction adds nothing.
        if (wert.Contains('.'))
        {
            var tokens = wert.Split('.');
            var ganz = tokens[0].TrimStart('0');
            var gruppen = tokens[1].TrimEnd('0');
            return (ganz.Length == 0 ? PatternStrings.C() : ganz)
                + (gruppen.Length > 0 ? PatternStrings.Bu() + gruppen : string.Empty);
        }
        // "0042" gives "42"; "0" and "000" both give PatternStrings.C(), so they compare equal.
        var stelle = wert.TrimStart('0');
        return stelle.Length == 0 ? PatternStrings.C() : stelle;
    }

    /// <summary>
    /// laengen[i] is the longest strictly increasing run ending at i; for 0, 5, 2, 7 it is 1, 2, 2,
    /// 3. Equal positions never extend a run.
    /// </summary>
    private static int LaengsteSteigendeFolge(IReadOnlyList<int> werte)
    {
        var laengen = new int[werte.Count];
        for (int i = 0; i < werte.Count; i++)
        {
            laengen[i] = 1;
            for (int j = 0; j < i; j++)
                if (werte[j] < werte[i]
                    && laengen[j] + 1 > laengen[i])
                    laengen[i] = laengen[j] + 1;
        }

        return laengen.Length == 0 ? 0 : laengen.Max();
    }

    /// <summary>Wörter gelten als erkannt, wenn beide Seiten nach der kanonischen Normalisierung identisch sind.</summary>
    public static IReadOnlyList<DiffWort> Vergleiche(
        IReadOnlyList<string> soll, IReadOnlyList<string> ist)
    {
        // kurzer LCS-Abgleich fuer die Differenz-Darstellung (Sprechfunk-kurz)
        var dp = new int[soll.Count + 1, ist.Count + 1];
        // dp[i, j] is the common subsequence length of soll from i and ist from j, filled
        // backwards so the walk below can look ahead.
        for (int i = soll.Count - 1; i >= 0; i--)
        for (int j = ist.Count - 1; j >= 0; j--)
            dp[i, j] = soll[i] == ist[j] ? dp[i + 1, j + 1] + 1
                : Math.Max(dp[i + 1, j], dp[i, j + 1]);

        var worte = new List<DiffWort>();
        int l = 0, m = 0;
        // Equal tokens advance both sides as Richtig; otherwise the side that keeps the longer
        // remaining common subsequence advances, and on a tie the template word is reported
        // missing first.
        while (l < soll.Count && m < ist.Count)
        {
            if (soll[l] == ist[m])
            {
                worte.Add(new DiffWort(soll[l], DiffArt.Richtig));
                l++;
                m++;
            }
            else if (dp[l + 1, m] >= dp[l, m + 1])
                worte.Add(new DiffWort(soll[l++], DiffArt.Fehlt));
            else
                worte.Add(new DiffWort(ist[m++], DiffArt.Zuviel));
        }

        // Whatever remains after one list runs out is all missing or all extra.
        worte.AddRange(soll.Skip(l).Select(w => new DiffWort(w, DiffArt.Fehlt)));
        worte.AddRange(ist.Skip(m).Select(w => new DiffWort(w, DiffArt.Zuviel)));
        return worte;
    }

    private static string Tipp(
        IReadOnlyList<AnswerPart> teile,
        IReadOnlyList<MatchScore> gefundene,
        int reihenfolge,
        int fuellwoerter,
        bool ohneErkanntes)
    {
        // Priority order: empty input, the first value part not fully matched (partial or not
        // found), the first literal part below half, order, fillers, and otherwise the default
        // text.
        if (ohneErkanntes) return Texts.Current[PatternStrings.Mp()];
        for (int i = 0; i < teile.Count; i++)
            if (teile[i].IsFilled && !gefundene[i].IsCertain)
                return Texts.Fill(gefundene[i].Score >= 0.5
                    ? PatternStrings.MR()
                    : PatternStrings.Ms(), teile[i].Text);
        for (int i = 0; i < teile.Count; i++)
            if (!teile[i].IsFilled
                && gefundene[i].Score < 0.5
                && teile[i].Text.Length > 0)
                return Texts.Fill(PatternStrings.MU(), teile[i].Text);
        if (reihenfolge < 100)
            return Texts.Current[PatternStrings.Mv()];
        if (fuellwoerter > 0)
            return Texts.Current[PatternStrings.MX()];
        return Texts.Current[PatternStrings.My()];
    }

    /// <summary>
    /// No total scores 100; halves round away from zero, so 1 of 8 = 12.5 gives 13.
    /// </summary>
    private static int Prozent(int anteil, int gesamt)
    {
        if (gesamt == 0)
            return 100;
        return (int)Math.Round(100d * anteil / gesamt, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Die beste Stelle eines Teils in den erkannten Wörtern: Anteil der Wörter, die dort in Folge passen (0..1),
    /// gesucht ab <paramref name="begin"/>, dann davor; sicher nur bei vollständiger Übereinstimmung.
    /// </summary>
    private static MatchScore BesteStelle(IReadOnlyList<string> teil, IReadOnlyList<string> erkannt, int begin)
    {
        // Returned unchanged when no position matches any token.
        var bester = new MatchScore(0, begin, false);
        // With five recognized tokens and begin 3, positions are tried as 3, 4, 0, 1, 2.
        var stellen = Enumerable.Range(begin, Math.Max(0, erkannt.Count - begin))
            .Concat(Enumerable.Range(0, Math.Min(begin, erkannt.Count)));
        foreach (var stelle in stellen)
        {
            // Counts tokens equal at the same offset, gaps allowed; offsets past the end count as
            // misses. teil is never empty because Bewerte drops token-less parts.
            var gleich = teil.Where((wort, i) => stelle + i < erkannt.Count && erkannt[stelle + i] == wort).Count();
            // Only a strictly better share replaces the earlier find, so positions from begin win ties.
            if ((double)gleich / teil.Count > bester.Score)
                bester = new MatchScore((double)gleich / teil.Count, stelle, gleich == teil.Count);
        }
        return bester;
    }

    /// <summary>
    /// Tokens are canonical, IsFilled marks value parts, and Text is shown in hints.
    /// </summary>
    private sealed record AnswerPart(IReadOnlyList<string> Tokens, bool IsFilled, string Text);

    /// <summary>
    /// Score is the matched share from 0 to 1, Position the start index in the recognized tokens,
    /// and IsCertain is set only when every token matched.
    /// </summary>
    private sealed record MatchScore(double Score, int Position, bool IsCertain);
}
