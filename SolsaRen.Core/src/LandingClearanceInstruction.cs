namespace SolsaRen.Core;

/// <summary>
/// ATC instruction granting landing clearance.
/// Aircraft can land on specified runway.
/// </summary>
/// <param name="Runway">Runway designator (e.g., "25L", "07C")</param>
/// <param name="Wind">Optional wind information for context</param>
/// <example>Tower [CALLSIGN], Runway [RUNWAY], Cleared to Land. Wind [WIND_DIRECTION] at [WIND_SPEED].</example>
public sealed record LandingClearanceInstruction(string Runway, string Wind) : AtcInstruction
{
    /// <summary>
    /// Shares the Runway kind with takeoff, so the two differ only in their wording.
    /// </summary>
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming cleared to land, with optional runway suffix</returns>
    /// <example>Runway [RUNWAY], Cleared to Land</example>
    public override string Readback() =>
        !string.IsNullOrWhiteSpace(Runway) ? "Runway " + Runway + ", Cleared to Land" : "Cleared to Land";

    /// <inheritdoc />
    /// <returns>Explanation of the landing clearance with optional wind information</returns>
    /// <example>Tower: Cleared to land, Runway [RUNWAY]. Wind [WIND_DIRECTION], speed [WIND_SPEED] knots.</example>
    public override string Explanation(Language language)
    {
        // A blank Runway falls back to the bare clearance, as in the readback.
        string text = string.IsNullOrWhiteSpace(Runway) ? Say(language, "Tower: Cleared to land", "Tower: Landung frei") : Say(language, "Tower: Cleared to land, Runway " + Runway, "Tower: Landung frei, Piste " + Runway);
        // Wind text is appended the same way whatever the language, without going through Say.
        if (!string.IsNullOrWhiteSpace(Wind))
            text += Wind;
        return text;
    }
}
