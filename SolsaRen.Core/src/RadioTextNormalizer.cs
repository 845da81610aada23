/*
 * Converts radio transcript text into tokens in which runs of spoken or written number words merge
 * into digit strings, so that texts can be compared token by token. Split lowercases the text and
 * breaks it into parts. Tokenize walks those parts and collects digits in a buffer. It adds
 * multiplier words into a running compound total. FlushNumber emits the pending number whenever an
 * ordinary word arrives, and once more at the end. Normalize joins the tokens with single spaces.
 */
using System.Globalization;
using System.Text;

namespace SolsaRen.Core;

/// <summary>
/// Vereinheitlicht gesprochene Flugfunk-Phrasen und verbundene Zahlwoerter vor dem Vergleich.
/// </summary>
public static class RadioTextNormalizer
{
    /// <summary>
    /// A match appends the mapped value to the digit buffer. This table is checked before
    /// SingleDigits, so a word found in both tables takes this value. Several keys share one value.
    /// </summary>
    private static readonly Dictionary<string, string> SpokenNumbers = new(StringComparer.OrdinalIgnoreCase)
    {
        [Phrases.PatternStrings.Ds()] = Phrases.PatternStrings.C(),
        [Phrases.PatternStrings.oy()] = Phrases.PatternStrings.C(),
        [Phrases.PatternStrings.DT()] = Phrases.PatternStrings.aR(),
        [Phrases.PatternStrings.oZ()] = Phrases.PatternStrings.aR(),
        [Phrases.PatternStrings.Dt()] = Phrases.PatternStrings.ap(),
        [Phrases.PatternStrings.DU()] = Phrases.PatternStrings.au(),
        [Phrases.PatternStrings.oz()] = Phrases.PatternStrings.au(),
        [Phrases.PatternStrings.Du()] = Phrases.PatternStrings.aO(),
        [Phrases.PatternStrings.PA()] = Phrases.PatternStrings.aO(),
        [Phrases.PatternStrings.DV()] = Phrases.PatternStrings.av(),
        [Phrases.PatternStrings.Pa()] = Phrases.PatternStrings.av(),
        [Phrases.PatternStrings.Dv()] = Phrases.PatternStrings.PB(),
        [Phrases.PatternStrings.DW()] = Phrases.PatternStrings.Pb(),
        [Phrases.PatternStrings.Dw()] = Phrases.PatternStrings.at(),
        [Phrases.PatternStrings.PC()] = Phrases.PatternStrings.at(),
        [Phrases.PatternStrings.DX()] = Phrases.PatternStrings.Pc(),
        [Phrases.PatternStrings.PD()] = Phrases.PatternStrings.Pc(),
    };

    /// <summary>
    /// These lookups are case-insensitive, like those in the other tables. A hit appends the mapped
    /// value to the same buffer that SpokenNumbers fills.
    /// </summary>
    private static readonly Dictionary<string, string> SingleDigits = new(StringComparer.OrdinalIgnoreCase)
    {
        [Phrases.PatternStrings.Pd()] = Phrases.PatternStrings.PE(),
        [Phrases.PatternStrings.Pe()] = Phrases.PatternStrings.PF(),
        [Phrases.PatternStrings.Pf()] = Phrases.PatternStrings.PG(),
        [Phrases.PatternStrings.Pg()] = Phrases.PatternStrings.PH(),
        [Phrases.PatternStrings.Ph()] = Phrases.PatternStrings.PI(),
        [Phrases.PatternStrings.Pi()] = Phrases.PatternStrings.PJ(),
        [Phrases.PatternStrings.Pj()] = Phrases.PatternStrings.PK(),
        [Phrases.PatternStrings.Pk()] = Phrases.PatternStrings.PL(),
        [Phrases.PatternStrings.Pl()] = Phrases.PatternStrings.PM(),
        [Phrases.PatternStrings.Pm()] = Phrases.PatternStrings.PN(),
        [Phrases.PatternStrings.Pn()] = Phrases.PatternStrings.PO(),
        [Phrases.PatternStrings.Po()] = Phrases.PatternStrings.PP(),
        [Phrases.PatternStrings.Pp()] = Phrases.PatternStrings.PQ(),
        [Phrases.PatternStrings.Pq()] = Phrases.PatternStrings.PR(),
        [Phrases.PatternStrings.Pr()] = Phrases.PatternStrings.PS(),
        [Phrases.PatternStrings.Ps()] = Phrases.PatternStrings.PT(),
        [Phrases.PatternStrings.Pt()] = Phrases.PatternStrings.PU(),
        [Phrases.PatternStrings.Pu()] = Phrases.PatternStrings.PV(),
    };

    /// <summary>
    /// These words turn into a decimal dot, but only while digits are pending and no multiplier has
    /// been seen. Otherwise they are emitted as plain words.
    /// </summary>
    private static readonly HashSet<string> PunktWoerter = new(StringComparer.OrdinalIgnoreCase)
    {
        Phrases.PatternStrings.aA(),
        Phrases.PatternStrings.Pv(),
    };

    /// <summary>
    /// Normalisiert einen Flugfunk-Text in vergleichbare Groß- und Kleinschreibung.
    /// </summary>
    public static string Normalize(string text) => string.Join(' ', Tokenize(text));

    /// <summary>
    /// Zerlegt einen Flugfunk-Text in Zahlen- und Wort-Tokens.
    /// </summary>
    public static string[] Tokenize(string text)
    {
        List<string> tokens = [];
        StringBuilder current = new();
        // Holds the sum of the groups already multiplied. Null means no multiplier word has
        // occurred since the last flush.
        long? compound = null;

        foreach (string part in Split(text))
        {
            if (SpokenNumbers.TryGetValue(part, out string? mapped))
            {
                current.Append(mapped);
                continue;
            }

            if (SingleDigits.TryGetValue(part, out string? digit))
            {
                current.Append(digit);
                continue;
            }

            if (IsDottedNumber(part))
            {
                current.Append(part);
                continue;
            }

            // For example, the parts "1", "2", a dot word and "5" build the buffer "12.5". A dot
            // word that arrives with nothing pending ends up as an ordinary token.
            if (PunktWoerter.Contains(part) && current.Length > 0 && compound is null)
            {
                current.Append('.');
                continue;
            }

            string key = part.ToLowerInvariant();
            long multiplier = key switch
            {
                var value when value == Phrases.PatternStrings.ox() => 100,
                var value when value == Phrases.PatternStrings.oY() => 1000,
                _ => 0,
            };
            // With "3" buffered, a 100-multiplier sets the compound to 0 + 3*100 = 300 and clears
            // the buffer. A later "20" is added at flush time, giving 320. A multiplier with no
            // pending number falls through and is kept as a word.
            if (multiplier > 0 && (current.Length > 0 || compound is not null))
            {
                // If the buffer is empty or does not parse, for example "1.5", the group counts as
                // 1.
                long count = current.Length > 0 && long.TryParse(current.ToString(), out long parsed)
                    ? parsed
                    : 1;
                compound = (compound ?? 0) + count * multiplier;
                current.Clear();
                continue;
            }

            // Any other word ends the pending number before the word itself is added.
            FlushNumber(tokens, current, ref compound);
            tokens.Add(part);
        }

        FlushNumber(tokens, current, ref compound);
        return [.. tokens];
    }

    private static void FlushNumber(List<string> tokens, StringBuilder current, ref long? compound)
    {
        // A pending compound absorbs a numeric buffer, so 300 plus "20" gives "320".
        if (compound is long value)
        {
            if (current.Length > 0 && long.TryParse(current.ToString(), out long part))
                value += part;
            else if (current.Length > 0)
            {
                tokens.Add(value.ToString(CultureInfo.InvariantCulture));
                tokens.Add(current.ToString());
                current.Clear();
                compound = null;
                return;
            }

            tokens.Add(value.ToString(CultureInfo.InvariantCulture));
            current.Clear();
            compound = null;
            return;
        }

        if (current.Length > 0)
        {
            // Strips a dot that a trailing dot word left behind, so "12." is emitted as "12".
            tokens.Add(current.ToString().TrimEnd('.'));
            current.Clear();
        }
    }

    /// <summary>
    /// Returns true only for text made of ASCII digits and dots that has at least one digit. An
    /// empty string or "." alone gives false.
    /// </summary>
    private static bool IsDottedNumber(string text)
    {
        bool hasDigit = false;
        foreach (char c in text)
        {
            if (char.IsAsciiDigit(c)) hasDigit = true;
            else if (c != '.') return false;
        }

        return hasDigit;
    }

    private static IEnumerable<string> Split(string text)
    {
        StringBuilder current = new();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // Letters and digits are tested with the Unicode-aware check. A dot is kept only right
            // after a digit, so "1.5" stays one part. Any other character ends the current part.
            if (char.IsLetterOrDigit(c))
                current.Append(char.ToLowerInvariant(c));
            else if (c == '.' && current.Length > 0 && char.IsAsciiDigit(current[^1]))
                current.Append('.');
            else if (current.Length > 0)
            {
                yield return current.ToString().TrimEnd('.');
                current.Clear();
            }
        }

        // Emits the last part, since the loop yields only when it meets a separator.
        if (current.Length > 0)
            yield return current.ToString().TrimEnd('.');
    }
}
