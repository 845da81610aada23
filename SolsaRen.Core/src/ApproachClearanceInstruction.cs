namespace SolsaRen.Core;

/// <summary>
/// ATC instruction granting approach clearance.
/// Aircraft cleared to land on specified runway via specified approach type.
/// </summary>
/// <param name="ApproachType">Approach type (e.g., "ILS 25L", "VOR-DME 07C")</param>
/// <param name="Runway">Optional runway designator</param>
/// <example>Arrival [CALLSIGN], Cleared [APPROACH_TYPE] approach, Runway [RUNWAY], Xponder [SQUAWK]</example>
public sealed record ApproachClearanceInstruction(string ApproachType, string Runway) : AtcInstruction
{
    /// <summary>
    /// This is the only instruction here that uses the Approach kind.
    /// </summary>
    public override InstructionKind Kind => InstructionKind.Approach;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming approach clearance with optional runway</returns>
    /// <example>Cleared ILS approach, Runway 25L</example>
    public override string Readback()
    {
        // A blank ApproachType is replaced by a fixed phrase, so the readback still names an
        // approach.
        string approach = string.IsNullOrWhiteSpace(ApproachType) ? "approach" : ApproachType + " approach";
        // ApproachType "ILS" with Runway "25L" gives "Cleared ILS approach, Runway 25L". With a
        // blank Runway, the text stops after the approach.
        return !string.IsNullOrWhiteSpace(Runway) ? "Cleared " + approach + ", Runway " + Runway : "Cleared " + approach;
    }

    /// <inheritdoc />
    /// <returns>Explanation of the approach clearance with runway designator</returns>
    /// <example>Arrival: Cleared ILS approach, Runway 25L, [CALLSIGN]</example>
    public override string Explanation(Language language)
    {
        // This value feeds only the German text. It falls back to "Radar" when ApproachType is
        // blank.
        string german = string.IsNullOrWhiteSpace(ApproachType) ? "Radar" : ApproachType + "-Anflug freigegeben";
        // This is the English counterpart of the value above, with the same "Radar" fallback.
        string english = string.IsNullOrWhiteSpace(ApproachType) ? "Radar" : "Cleared " + ApproachType + " approach";
        return !string.IsNullOrWhiteSpace(Runway) ? Say(language, $"Arrival: {english}, runway {Runway}", $"Anflug: {german}, Piste {Runway}") : Say(language, $"Arrival: {english}", $"Anflug: {german}");
    }
}
