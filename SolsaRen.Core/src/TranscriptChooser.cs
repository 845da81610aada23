namespace SolsaRen.Core;

/// <summary>The chosen winner plus everything diagnostics needs to explain
/// why it won without rescoring.</summary>
/// <param name="Index">which candidate won</param>
/// <param name="Text">the winning text itself</param>
/// <param name="Parsed">the winner parsed against the context, for the bus</param>
/// <param name="Score">its precomputed score</param>
/// <param name="CandidateCount">how many readings were on offer</param>
/// <param name="OverrodeFirstChoice">whether anything beat candidate zero</param>
public sealed record ChosenTranscript(
    int Index,
    string Text,
    ParsedTransmission Parsed,
    TransmissionScore Score,
    int CandidateCount,
    bool OverrodeFirstChoice);

/// <summary>Picks the best reading among several transcripts of the same utterance.</summary>
/// <remarks>Parses and scores each candidate in order. Only a strictly higher score takes over, so ties stay with
/// the earliest one.</remarks>
public sealed class TranscriptChooser
{
    private readonly AtcTransmissionParser parser;

    public TranscriptChooser(AtcTransmissionParser parser)
    {
        this.parser = parser;
    }

    public ChosenTranscript Choose(IReadOnlyList<string> candidates, FlightContext context)
    {
        // Empty input still returns a parsed and scored result with count 0, so callers need no
        // special case.
        if (candidates.Count == 0)
        {
            ParsedTransmission empty = parser.Parse(string.Empty, context);
            return new ChosenTranscript(
                0,
                string.Empty,
                empty,
                TransmissionScorer.Score(empty),
                0,
                false);
        }

        int bestIndex = 0;
        string best = candidates[0];
        // Candidate zero is the baseline; each candidate is parsed and scored exactly once.
        ParsedTransmission bestParsed = parser.Parse(best, context);
        TransmissionScore bestScore = TransmissionScorer.Score(bestParsed);

        for (int index = 1; index < candidates.Count; index++)
        {
            ParsedTransmission parsed = parser.Parse(candidates[index], context);
            TransmissionScore score = TransmissionScorer.Score(parsed);

            // The strict comparison keeps the earlier candidate on equal scores.
            if (score.Value > bestScore.Value)
            {
                bestIndex = index;
                best = candidates[index];
                bestParsed = parsed;
                bestScore = score;
            }
        }

        // OverrodeFirstChoice is true only when a later candidate scored strictly higher.
        return new ChosenTranscript(
            bestIndex,
            best,
            bestParsed,
            bestScore,
            candidates.Count,
            bestIndex != 0);
    }
}
