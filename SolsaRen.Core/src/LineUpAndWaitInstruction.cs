namespace SolsaRen.Core;

/// <summary>
/// ATC instruction to line up and wait on a runway.
/// Aircraft moves onto the runway and waits for takeoff clearance.
/// </summary>
/// <param name="Runway">Runway designator (e.g., "25L", "07C")</param>
/// <example>Tower [CALLSIGN], Runway [RUNWAY], Line up and wait.</example>
public sealed record LineUpAndWaitInstruction(string Runway) : AtcInstruction
{
    /// <summary>
    /// Grouped under the Runway kind, alongside the takeoff, landing and go-around instructions.
    /// </summary>
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming line up and wait, with optional runway suffix</returns>
    /// <example>Line Up and Wait, Runway [RUNWAY]</example>
    public override string Readback() =>
        !string.IsNullOrWhiteSpace(Runway) ? "Line Up and Wait, Runway " + Runway : "Line Up and Wait";

    /// <inheritdoc />
    /// <returns>Explanation of the line up and wait instruction in the requested language</returns>
    /// <example>Tower: Line [CALLSIGN] up and wait, Runway [RUNWAY] | Tower: Aufrollen und warten, Piste [RUNWAY]</example>
    public override string Explanation(Language language) =>
        !string.IsNullOrWhiteSpace(Runway)
            ? Say(language, "Tower: Line up and wait, Runway " + Runway, "Tower: Aufrollen und warten, Piste " + Runway)
            : Say(language, "Tower: Line up and wait", "Tower: Aufrollen und warten");
}
