namespace SolsaRen.Core;

/// <summary>
/// ATC instruction granting takeoff clearance.
/// Aircraft is cleared to take off when runway is clear.
/// </summary>
/// <param name="Runway">Runway designator (e.g., "25L", "07C")</param>
/// <param name="Wind">Optional wind information for context</param>
/// <example>Tower [CALLSIGN], Runway [RUNWAY], Cleared for Take-off. Wind [WIND_DIRECTION] at [WIND_SPEED].</example>
public sealed record TakeoffClearanceInstruction(string Runway, string Wind) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming cleared for takeoff, with optional runway suffix</returns>
    /// <example>Runway [RUNWAY], Cleared for Take-off</example>
    public override string Readback() =>
        !string.IsNullOrWhiteSpace(Runway) ? "Runway " + Runway + ", Cleared for Take-off" : "Cleared for Take-off";

    /// <inheritdoc />
    /// <returns>Explanation of the takeoff clearance with optional wind information</returns>
    /// <example>Tower: Cleared for take-off, Runway [RUNWAY]. Wind [WIND_DIRECTION], speed [WIND_SPEED] knots.</example>
    public override string Explanation(Language language)
    {
        // A null, empty or whitespace Runway drops the runway clause. Say picks the English or
        // German text by language.
        string text = string.IsNullOrWhiteSpace(Runway) ? Say(language, "Tower: Cleared for take-off", "Tower: Start frei") : Say(language, "Tower: Cleared for take-off, Runway " + Runway, "Tower: Start frei, Piste " + Runway);
        // Wind is appended only when it has visible content, so a null Wind leaves the base
        // sentence unchanged.
        if (!string.IsNullOrWhiteSpace(Wind))
            text += Say(language, Wind, Wind);
        // The result always starts with the tower clause, and any wind text follows it.
        return text;
    }
}
