/*
 * Speech-to-text phrases are cleaned in two public steps. VorNormalisierung rewrites up to three
 * number tokens after "decimal". Correct runs the ordered Rules, normalizes whitespace, trims, and
 * then calls FasseZiffernfolgenZusammen. That helper joins a run of digit tokens and number words
 * into one number, but only behind a StellenJeKennung key or a token matching the z() pattern, and
 * only when the run's length fits that token's range. Shared state is three static readonly
 * tables, which these methods only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolsaRen.Core;

public static partial class AtcPhraseCorrector
{
    /// <summary>
    /// Alles hinter einem gefundenen "decimal" wird zu höchstens drei Ziffern normalisiert.
    /// </summary>
    public static string VorNormalisierung(string text)
    {
        // Null, empty or whitespace-only input is returned as given, so null stays null. Otherwise
        // each captured token is lowercased and looked up in ZiffernAlsWort: a hit becomes its
        // mapped value, a miss keeps its original spelling, and the tokens are rejoined with
        // single spaces.
        if (string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        // Analysiert nur Tokens nach einem gefundenen Dezimaltrenner.
        return DezimalNachDreiStellen()
            .Replace(text, match => match.Groups[Phrases.PatternStrings.D()].Value +
                                    string.Join(' ', match.Groups[Phrases.PatternStrings.c()].Captures
                                        .Select(captured => ZiffernAlsWort.TryGetValue(
                                            captured.Value.ToLowerInvariant(), out string? ziffer)
                                            ? ziffer
                                            : captured.Value)));
    }

    /// <summary>
    /// Takes one to three digit tokens after "decimal". Commas and spaces between them are consumed
    /// too, so the rejoined output uses single spaces only; those after the last token stay, so the
    /// next word keeps its space.
    /// </summary>
    [GeneratedRegex(@"(?<vor>\bdecimal\s+)(?:(?<teil>for|fore|to|too|won|von|bon|bond|ate|free|fiver|\d|one|two|three|four|five|six|seven|eight|nine|niner|zero|tree|fife)\b[\s,]*){1,3}(?<=\w)", RegexOptions.IgnoreCase)]
    private static partial Regex DezimalNachDreiStellen();

    /// <summary>
    /// Normalisiert per Pattern abgedeckte STT-Fehlhörungen und fasst danach
    /// gesprochene Ziffernfolgen hinter Kennungs-Token zu einer Zahl zusammen.
    /// Nicht abgedeckte Tokens bleiben unverändert.
    /// </summary>
    public static string Correct(string normalizedText)
    {
        if (string.IsNullOrWhiteSpace(normalizedText))
        {
            return normalizedText;
        }

        string corrected = normalizedText;
        // Rules run in array order, each on the previous rule's output, so reordering entries
        // changes what later patterns see.
        foreach ((Regex pattern, string replacement) in Rules)
        {
            corrected = pattern.Replace(corrected, replacement);
        }

        // This must run before FasseZiffernfolgenZusammen, which splits on single spaces. Leading or
        // trailing spaces would create empty tokens there.
        corrected = Regex.Replace(corrected, Phrases.PatternStrings.y(), Phrases.PatternStrings.Z()).Trim();

        return FasseZiffernfolgenZusammen(corrected);
    }

    /// <summary>
    /// Example: take a key K with range (2, 3), a word W that maps to one character d, and a token
    /// X that is neither digits nor a ZiffernAlsWort key. "K 4 W X" collects "4d" (length 2) into
    /// the slot after K, empties W and gives "K 4d X". A forced token T with range (1, 3) absorbs
    /// the digits instead, so "T 1 2 W X" becomes "T12d X".
    /// </summary>
    private static string FasseZiffernfolgenZusammen(string normalizedText)
    {
        string[] tokens = normalizedText.Split(' ');
        bool zusammengefasst = false;
        for (int i = 0; i < tokens.Length; i++)
        {
            // A token that matches this pattern is merged even when it is not a StellenJeKennung key.
            // In that case it uses the aA length range.
            bool erzwungene = Regex.IsMatch(tokens[i], Phrases.PatternStrings.z());
            // Key lookup is ordinal and case-sensitive. A forced token that is also a key uses the
            // key's range but still absorbs the digits into itself.
            if (!StellenJeKennung.TryGetValue(tokens[i], out (int Min, int Max) typ))
            {
                if (!erzwungene)
                {
                    continue;
                }

                // The indexer throws KeyNotFoundException if aA is missing from StellenJeKennung.
                typ = StellenJeKennung[Phrases.PatternStrings.aA()];
            }

            int start = i + 1;
            var digits = new System.Text.StringBuilder();
            bool gesprocheneZiffer = false;
            // The scan stops at the first token that is neither all ASCII digits nor a
            // ZiffernAlsWort key. Start then holds that token's index, or tokens.Length at the end
            // of the text.
            for (; start < tokens.Length; start++)
            {
                string tokenText = tokens[start];
                // The length check stops an empty token from counting as digits, because All is
                // true on an empty sequence.
                if (tokenText.Length > 0 && tokenText.All(char.IsAsciiDigit))
                {
                    digits.Append(tokenText);
                    continue;
                }

                // Exact, case-sensitive lookup, unlike VorNormalisierung, which lowercases before
                // looking up.
                if (!ZiffernAlsWort.TryGetValue(tokenText, out string? digit))
                {
                    break;
                }

                digits.Append(digit);
                gesprocheneZiffer = true;
            }

            bool hatZahl = digits.Length > 0 &&
                                  tokens.Skip(i + 1).Take(start - (i + 1)).Any(token => token.All(char.IsAsciiDigit));
            // A run of only digit tokens or only number words is left alone. The length bounds are
            // inclusive and count collected characters, so range (4, 4) needs exactly four.
            if (gesprocheneZiffer && hatZahl &&
                digits.Length >= typ.Min && digits.Length <= typ.Max)
            {
                // A forced token gets the number glued to its own text. A key token keeps its
                // text, and the number replaces the first scanned token.
                if (erzwungene)
                {
                    tokens[i] += digits.ToString();
                }
                else
                {
                    tokens[i + 1] = digits.ToString();
                }

                // Emptied slots stay in the array so indices remain valid during the loop. They
                // are dropped only when the result is joined.
                for (int erasedIndex = erzwungene ? i + 1 : i + 2; erasedIndex < start; erasedIndex++)
                {
                    tokens[erasedIndex] = string.Empty;
                }

                zusammengefasst = true;
                // After i++ the loop lands on the token that ended the scan, and that token may
                // itself be a key.
                i = start - 1;
            }
        }

        // Without any merge the input string itself is returned, not a rejoined copy.
        if (!zusammengefasst)
        {
            return normalizedText;
        }

        return string.Join(' ', tokens.Where(token => token.Length > 0));
    }

    /// <summary>
    /// Each rule pairs a compiled, case-insensitive regex with its replacement. Some rules share a
    /// replacement, so different mishearings end as the same text.
    /// </summary>
    private static readonly (Regex Pattern, string Replacement)[] Rules =
    [
        (new Regex(Phrases.PatternStrings.aa(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.aB()),
        (new Regex(Phrases.PatternStrings.ab(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.aB()),
        (new Regex(Phrases.PatternStrings.aC(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ac()),
        (new Regex(Phrases.PatternStrings.aD(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ad()),
        (new Regex(Phrases.PatternStrings.aE(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ad()),
        (new Regex(Phrases.PatternStrings.ae(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.u()),
        (new Regex(Phrases.PatternStrings.aF(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.af()),
        (new Regex(Phrases.PatternStrings.aG(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ag()),
        (new Regex(Phrases.PatternStrings.aH(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ah()),
        (new Regex(Phrases.PatternStrings.aI(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ai()),
        (new Regex(Phrases.PatternStrings.aJ(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.aj()),
        (new Regex(Phrases.PatternStrings.aK(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ak()),
        (new Regex(Phrases.PatternStrings.aL(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.al()),
        (new Regex(Phrases.PatternStrings.aM(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.am()),
        (new Regex(Phrases.PatternStrings.aN(), RegexOptions.IgnoreCase | RegexOptions.Compiled), Phrases.PatternStrings.ac())
    ];

    /// <summary>
    /// Ordinal comparer, so keys match only in exact case. Several words map to the same value.
    /// </summary>
    private static readonly Dictionary<string, string> ZiffernAlsWort = new(StringComparer.Ordinal)
    {
        [Phrases.PatternStrings.an()] = Phrases.PatternStrings.aO(), [Phrases.PatternStrings.ao()] = Phrases.PatternStrings.aO(), [Phrases.PatternStrings.aP()] = Phrases.PatternStrings.ap(), [Phrases.PatternStrings.aQ()] = Phrases.PatternStrings.ap(),
        [Phrases.PatternStrings.aq()] = Phrases.PatternStrings.aR(), [Phrases.PatternStrings.ar()] = Phrases.PatternStrings.aR(), [Phrases.PatternStrings.aS()] = Phrases.PatternStrings.aR(), [Phrases.PatternStrings.@as()] = Phrases.PatternStrings.aR(),
        [Phrases.PatternStrings.aT()] = Phrases.PatternStrings.at(), [Phrases.PatternStrings.aU()] = Phrases.PatternStrings.au(), [Phrases.PatternStrings.aV()] = Phrases.PatternStrings.av()
    };

    /// <summary>
    /// Each key token's value is an inclusive (Min, Max) count of collected digit characters. The
    /// aA entry is also the fallback range for forced tokens, and u() is both a key here and a
    /// replacement in Rules.
    /// </summary>
    private static readonly Dictionary<string, (int Min, int Max)> StellenJeKennung = new(StringComparer.Ordinal)
    {
        [Phrases.PatternStrings.aW()] = (2, 3), [Phrases.PatternStrings.aw()] = (1, 3), [Phrases.PatternStrings.aX()] = (4, 4),
        [Phrases.PatternStrings.u()] = (3, 4), [Phrases.PatternStrings.ax()] = (2, 3), [Phrases.PatternStrings.aA()] = (1, 3),
        [Phrases.PatternStrings.T()] = (1, 2)
    };
}
