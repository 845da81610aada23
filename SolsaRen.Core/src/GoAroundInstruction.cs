namespace SolsaRen.Core;

/// <summary>
/// ATC instruction for go-around procedure.
/// Aircraft must abort landing and climb to safe altitude.
/// </summary>
/// <example>Tower [CALLSIGN], Going Around.</example>
public sealed record GoAroundInstruction : AtcInstruction
{
    /// <summary>
    /// Classed as Runway even though the record carries no runway designator.
    /// </summary>
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming going around</returns>
    /// <example>Going around, [CALLSIGN]</example>
    public override string Readback() => "Going Around";

    /// <inheritdoc />
    /// <returns>Explanation of the go-around instruction</returns>
    /// <example>Tower: Making a go around, [CALLSIGN]</example>
    public override string Explanation(Language language) => Say(language, "Tower: Go around", "Tower: Durchstarten");
}
