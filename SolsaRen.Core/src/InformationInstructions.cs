namespace SolsaRen.Core;

/// <summary>
/// Information instruction indicating radar contact with aircraft.
/// Used during radar vectoring procedures.
/// </summary>
/// <example>Radar contact, [CALLSIGN].</example>
public sealed record RadarContactInstruction : AtcInstruction
{
    /// <inheritdoc />
    public override InstructionKind Kind => InstructionKind.Information;

    /// <inheritdoc />
    /// <returns>Empty string - radar contact requires no readback</returns>
    public override string Readback() => string.Empty;

    /// <inheritdoc />
    /// <returns>Explanation of radar contact in the requested language</returns>
    /// <example>Radar contact | Radarkontakt</example>
    public override string Explanation(Language language) => Say(language, "Radar contact", "Radarkontakt");
}

/// <summary>
/// Information instruction asking aircraft to standby.
/// Temporary instruction to hold off other commands.
/// </summary>
/// <example>Unable [INSTRUCTION], Hold Short. Standby.</example>
public sealed record StandbyInstruction : AtcInstruction
{
    /// <inheritdoc />
    public override InstructionKind Kind => InstructionKind.Information;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming standby</returns>
    public override string Readback() => "Standby";

    /// <inheritdoc />
    /// <returns>Explanation of the standby instruction</returns>
    public override string Explanation(Language language) => Say(language, "Stand by", "Bitte warten");
}

/// <summary>
/// Information instruction asking aircraft to repeat last transmission.
/// Used when ATC didn't catch or understand pilot's transmission.
/// </summary>
/// <example>Say Again.</example>
public sealed record SayAgainInstruction : AtcInstruction
{
    /// <inheritdoc />
    public override InstructionKind Kind => InstructionKind.Information;

    /// <inheritdoc />
    /// <returns>Empty string - say again requires no readback</returns>
    public override string Readback() => string.Empty;

    /// <inheritdoc />
    /// <returns>Explanation of the say again instruction</returns>
    public override string Explanation(Language language) => Say(language, "Say again", "Bitte wiederholen");
}
