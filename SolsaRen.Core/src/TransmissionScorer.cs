/*
 * Scores a parsed transmission: it counts plausible and implausible instructions and adds a
 * weighted callsign score.
 */
namespace SolsaRen.Core;

/// <summary>Score transmission</summary>
public readonly record struct TransmissionScore(double Value, int Plausible, int Implausible);

/// <summary>Score parsed sequence</summary>
public static class TransmissionScorer
{
    /// <summary>
    /// Example: 3 plausible and 1 implausible instruction with a callsign score of 0.8 give 3 − 1.5
    /// + 0.4 = 1.9.
    /// </summary>
    private const double PlausibleBonus = 1.0, ImplausiblePenalty = 1.5, CallsignWeight = 0.50;
    /// <summary>Score transcript</summary>
    public static TransmissionScore Score(ParsedTransmission transmission)
    {
        int good = 0, bad = 0;
        foreach (var i in transmission.Instructions)
            if (InstructionPlausibility.IsPlausible(i)) good++; else bad++;
        return new TransmissionScore(good * PlausibleBonus - bad * ImplausiblePenalty + transmission.CallsignScore * CallsignWeight, good, bad);
    }
}
