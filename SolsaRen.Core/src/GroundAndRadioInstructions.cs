namespace SolsaRen.Core;

/// <summary>An instruction to fly directly to a waypoint.</summary>
public sealed record DirectToInstruction(string Waypoint) : AtcInstruction
{
    /// <summary>Returns the vector instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Vector;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => "DIRECT " + Waypoint;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => Say(language, "Direct " + Waypoint + ".", "Direkt nach " + Waypoint + ".");
}

/// <summary>A transponder code instruction extracted from ATC speech.</summary>
public sealed record SquawkInstruction(string Code) : AtcInstruction
{
    /// <summary>Returns the transponder instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Transponder;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => "SQUAWK " + Code;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => Say(language, "Squawk " + Code + ".", "Transponder " + Code + ".");
}

/// <summary>An altimeter setting instruction expressed as QNH.</summary>
public sealed record QnhInstruction(string Value, bool IsInchesOfMercury) : AtcInstruction
{
    /// <summary>Returns the QNH instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Pressure;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => IsInchesOfMercury ? "ALTIMETER " + Value : "QNH " + Value;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => IsInchesOfMercury
        ? Say(language, "Altimeter " + Value + " inHg.", "QNH " + Value + " inHg.")
        : Say(language, "QNH " + Value + " hPa.", "QNH " + Value + " hPa.");
}

/// <summary>A radio frequency switch instruction.</summary>
public sealed record FrequencyChangeInstruction(string Station, string Frequency, bool MonitorOnly) : AtcInstruction
{
    /// <summary>Returns the frequency instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Frequency;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback()
    {
        // MonitorOnly only changes the verb; station and frequency are handled the same way in
        // both cases.
        string verb = MonitorOnly ? "MONITOR" : "CHANGE TO";
        // Blank parts are dropped together with their leading space, so a missing station gives no
        // double space. Station "TOWER" with a blank frequency reads "CHANGE TO TOWER".
        string stationText = string.IsNullOrWhiteSpace(Station) ? string.Empty : " " + Station;
        string frequencyText = string.IsNullOrWhiteSpace(Frequency) ? string.Empty : " " + Frequency;
        // Trim is a final guard on the joined text; with both parts blank the result is the bare
        // verb.
        return (verb + stationText + frequencyText).Trim();
    }

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language)
    {
        // Separate fallbacks are kept for each language, because the blank-station wording differs
        // between the two texts.
        string station = string.IsNullOrWhiteSpace(Station) ? "the next station" : Station;
        string germanStation = string.IsNullOrWhiteSpace(Station) ? "die nächste Station" : Station;
        // The frequency phrase is empty when the frequency is blank, so the sentence ends straight
        // after the station, as in "Monitor the next station.".
        string freqText = string.IsNullOrWhiteSpace(Frequency) ? string.Empty : " on " + Frequency;
        string germanFreqText = string.IsNullOrWhiteSpace(Frequency) ? string.Empty : " auf " + Frequency;
        // Monitoring and switching share the same station and frequency pieces and differ only in
        // the leading verb.
        if (MonitorOnly)
        {
            return Say(language, "Monitor " + station + freqText + ".", "Höre auf " + germanStation + germanFreqText + ".");
        }

        return Say(language, "Change to " + station + freqText + ".", "Wechsel nach " + germanStation + germanFreqText + ".");
    }
}

/// <summary>A pushback instruction.</summary>
public sealed record PushbackInstruction(string Facing) : AtcInstruction
{
    /// <summary>Returns the ground instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Ground;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => string.IsNullOrWhiteSpace(Facing) ? "PUSHBACK APPROVED" : "PUSHBACK FACING " + Facing;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => string.IsNullOrWhiteSpace(Facing)
        ? Say(language, "Pushback approved.", "Schieben bestätigt.")
        : Say(language, "Pushback facing " + Facing + ".", "Schieben nach " + Facing + ".");
}

/// <summary>A taxi route instruction.</summary>
public sealed record TaxiInstruction(string Destination, string Route, string HoldingPoint) : AtcInstruction
{
    /// <summary>Returns the ground instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Ground;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback()
    {
        // Each part is added only when non-blank, so with all three blank the readback is just
        // "TAXI".
        string readback = "TAXI";
        if (!string.IsNullOrWhiteSpace(Destination))
        {
            readback = readback + " TO " + Destination;
        }
        // The readback puts the route before the holding point, as the explanation does, so
        // Destination "A", Route "B", HoldingPoint "C" reads "TAXI TO A VIA B VIA C".
        if (!string.IsNullOrWhiteSpace(Route))
        {
            readback = readback + " VIA " + Route;
        }
        if (!string.IsNullOrWhiteSpace(HoldingPoint))
        {
            readback = readback + " VIA " + HoldingPoint;
        }
        return readback;
    }

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language)
    {
        // The sentence is built by appending each non-blank part, keeping the same Say argument
        // order in every step.
        string text = Say(language, "Taxi", "Rollen");
        if (!string.IsNullOrWhiteSpace(Destination))
        {
            text += Say(language, " to " + Destination, " zu " + Place(language, Destination));
        }
        // Route is passed through unchanged, while Destination and HoldingPoint go through Place
        // for the German text.
        if (!string.IsNullOrWhiteSpace(Route))
        {
            text += Say(language, " Via " + Route, " Via " + Route);
        }
        if (!string.IsNullOrWhiteSpace(HoldingPoint))
        {
            text += Say(language, " Via " + HoldingPoint, " Via " + Place(language, HoldingPoint));
        }
        // The period is always appended, so with no parts the result is the single word plus ".".
        return text + ".";
    }
}

/// <summary>A hold-short instruction.</summary>
public sealed record HoldShortInstruction(string Location) : AtcInstruction
{
    /// <summary>Returns the ground instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Ground;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => "HOLD SHORT " + Location;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => Say(language, "Hold short " + Location + ".", "Warte vor " + Place(language, Location) + ".");
}

/// <summary>A runway crossing instruction.</summary>
public sealed record CrossRunwayInstruction(string Runway) : AtcInstruction
{
    /// <summary>Returns the runway instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback() => Runway.Length <= 0 ? "CROSS" : "CROSS " + Runway;

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language) => Say(language, "Cross runway " + Runway + ".", "Bahn überqueren " + Runway + ".");
}

/// <summary>An instruction to vacate the active runway.</summary>
public sealed record VacateRunwayInstruction(string Richtung, string Abrollweg) : AtcInstruction
{
    /// <summary>Returns the runway instruction kind.</summary>
    public override InstructionKind Kind => InstructionKind.Runway;

    /// <summary>Returns the read-back text.</summary>
    public override string Readback()
    {
        // A named exit wins over a direction: when Abrollweg is non-empty, Richtung is ignored.
        // Both strings must be non-null, since Length is read directly and null would throw.
        if (Abrollweg.Length > 0)
        {
            return "VACATE AT " + Abrollweg;
        }

        // Only an exactly empty Richtung gives the generic text; a whitespace-only value still has
        // a length and falls through to "VACATE " plus that whitespace.
        if (Richtung.Length <= 0)
        {
            return "VACATE RUNWAY";
        }

        return "VACATE " + Richtung;
    }

    /// <summary>Returns user-facing instruction explanation.</summary>
    public override string Explanation(Language language)
    {
        // Checks run in the same order as in Readback, so the explanation names the same target as
        // the readback.
        if (Abrollweg.Length > 0)
        {
            return Say(language, "Vacate at " + Abrollweg + ".", "Bahn verlassen bei " + Abrollweg + ".");
        }

        if (Richtung.Length <= 0)
        {
            return Say(language, "Vacate runway.", "Bahn frei machen.");
        }

        return Say(language, "Vacate " + (Richtung == "NÄCHSTE" ? "at the next taxiway" : "next") + ".", "Bahn verlassen nach " + Richtung + ".");
    }
}
