namespace SolsaRen.Core;

/// <summary>
/// ATC instruction granting IFR (Instrument Flight Rules) clearance.
/// Authorizes flight to specified destination under IFR.
/// </summary>
/// <param name="Destination">Destination airport identifier</param>
/// <param name="Departure">Current departure airport identifier</param>
/// <param name="InitialClimb">Initial climb altitude and settings</param>
/// <example>Clearance [CALLSIGN], you're IFR to [DESTINATION] via [FIX] [FIX] [FIX]. Initially climb [ALTITUDE].</example>
public sealed record IfrClearanceInstruction(string Destination, string Departure, string InitialClimb) : AtcInstruction
{
    /// <inheritdoc />
    public override InstructionKind Kind => InstructionKind.Clearance;

    /// <inheritdoc />
    /// <returns>Pilot readback confirming IFR clearance with full details</returns>
    /// <example>Cleared to [DESTINATION], departing [DEPARTURE], initial climb [ALTITUDE]</example>
    public override string Readback()
    {
        // The parts are appended in a fixed order: destination, departure, then climb. Each one is skipped
        // when blank. "EGLL", "LFPG", "FL50" gives "Cleared to EGLL departing LFPG, Initial Climb FL50".
        string text = "Cleared";
        if (!string.IsNullOrWhiteSpace(Destination))
            text += " to " + Destination;
        // The "Initial Climb" label is added only when a departure is given, so a blank Departure
        // leaves the climb value without its label.
        if (!string.IsNullOrWhiteSpace(Departure))
            text += " departing " + Departure + ", Initial Climb";
        if (!string.IsNullOrWhiteSpace(InitialClimb))
            text += " " + InitialClimb;
        // If every field is blank, the result is just "Cleared".
        return text;
    }

    /// <inheritdoc />
    /// <returns>Detailed explanation of the IFR clearance in the requested language</returns>
    /// <example>Clearance: [CALLSIGN] cleared to [DESTINATION], departing [DEPARTURE], initial climb [ALTITUDE] | Freigabe: [CALLSIGN] frei nach [DESTINATION], Anfangssteigflug [ALTITUDE]</example>
    public override string Explanation(Language language)
    {
        // Each segment goes through Say separately, so every appended part follows the same
        // language choice.
        string text = Say(language, "Clearance: Cleared", "Freigabe: Frei");
        if (!string.IsNullOrWhiteSpace(Destination))
            text += Say(language, " to " + Destination, " nach " + Destination);
        if (!string.IsNullOrWhiteSpace(Departure))
            text += Say(language, ", departing " + Departure, ", Abflug " + Departure);
        // The initial-climb label is added after the departure part in every case, even when
        // InitialClimb is blank.
        text += Say(language, ", Initial Climb ", ", Anfangssteigflug ");
        // The climb value is appended only when it is non-blank, after the fixed label.
        if (!string.IsNullOrWhiteSpace(InitialClimb))
            text += InitialClimb;
        return text;
    }
}
