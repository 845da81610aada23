namespace SolsaRen.Core;

/// <summary>
/// Tests for Whisper-style decoder hallucinations — fabricated text that
/// looks like a confident reading. A cheap second pair of eyes downstream,
/// independent of model and locale.
/// </summary>
public static class TranscriptHygiene
{
    /// <summary>Text the decoder makes up from silence, noise or its training
    /// captions — exact matches only, once surrounding punctuation is trimmed.</summary>
    private static readonly HashSet<string> KnownHallucinations = new(StringComparer.OrdinalIgnoreCase)
    {
        Zeichenfolgen.FloskelZuschauen,
        Zeichenfolgen.FloskelAbonnieren,
        Zeichenfolgen.FloskelAmara,
        Zeichenfolgen.FloskelAmaraDeutsch,
        Zeichenfolgen.FloskelZdf,
        Zeichenfolgen.FloskelZuschauenDeutsch,
    };

    private const char LastLatinLetter = '\u024F';

    public static bool IsLikelyHallucination(string? text)
    {
        string trimmed = (text ?? string.Empty).Trim();
        // Empty or whitespace-only text is never flagged.
        if (trimmed.Length == 0)
            return false;

        // The lookup is an exact, case-insensitive match after edge punctuation is trimmed; text
        // merely containing an entry does not match.
        if (KnownHallucinations.Contains(TrimPunctuation(trimmed)))
            return true;

        if (HasForeignScript(trimmed))
            return true;

        return Loops(trimmed);
    }

    /// <summary>
    /// Letters outside the Latin script — neither ATC English nor German
    /// needs them, so three of them point to captions the decoder picked
    /// up in training.
    /// </summary>
    private static bool HasForeignScript(string text)
    {
        int foreign = 0;
        foreach (char character in text)
        {
            // A code above U+024F is past Latin Extended-B, so umlauts and accents stay clear.
            // The scan stops as soon as the third such letter is found.
            if (char.IsLetter(character) && character > LastLatinLetter && ++foreign >= 3)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Speech under tail noise tends to run out early and the decoder keeps
    /// writing — the same phrase over and over, in one utterance. A phrase of
    /// up to six words that comes back at least three times in a row and
    /// covers most of the text counts; ordinary repetition (roger, roger,
    /// say again) stays clear of these bounds.
    /// </summary>
    private static bool Loops(string text)
    {
        // Splitting with a null separator array splits on any whitespace.
        string[] words = text.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
        // Texts under six words are never treated as loops.
        if (words.Length < 6)
            return false;

        // The period is capped at six words and at a third of the text, so three repeats always
        // fit.
        for (int period = 1; period <= Math.Min(6, words.Length / 3); period++)
        {
            for (int start = 0; start + 2 * period <= words.Length; start++)
            {
                int repeats = 1;
                // This counts back-to-back repeats only; one differing word ends the run.
                for (int next = start + period; next + period <= words.Length && SamePhrase(words, start, next, period); next += period)
                    repeats++;

                // For example, 10 words with a two-word phrase repeated three times cover 6 words,
                // which is at least 0.6 × 10, so the text is flagged.
                if (repeats >= 3 && repeats * period >= words.Length * 0.6)
                    return true;
            }
        }

        return false;
    }

    private static bool SamePhrase(string[] words, int first, int second, int length)
    {
        for (int offset = 0; offset < length; offset++)
        {
            if (!string.Equals(words[first + offset], words[second + offset], StringComparison.OrdinalIgnoreCase))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Only leading and trailing characters are removed; inner punctuation stays.
    /// </summary>
    private static string TrimPunctuation(string text) =>
        text.Trim(' ', '.', ',', '!', '?', ';', ':', '-', '"', '\'');
}
