/*
 * Models parsed air traffic control instructions as immutable records, each giving a German
 * readback and an explanation in a chosen language. The abstract base holds the Kind category, the
 * matched text and its position, and each concrete record sets its own Kind and formats its fields
 * into both outputs. Readbacks are German whatever the language, while explanations hand an
 * English and a German sentence to Say, which defers the choice to Texts.Pick. The three altitude
 * records share Kind Altitude; heading and resume-own-navigation share Vector.
 */
using System;

namespace SolsaRen.Core;

public abstract record AtcInstruction
{
    public abstract InstructionKind Kind { get; }
    /// <summary>
    /// RawMatch and Position are init-only and default to empty and zero; as record members they
    /// count in value equality, so otherwise equal instructions at different positions compare
    /// unequal.
    /// </summary>
    public string RawMatch { get; init; } = string.Empty;
    public int Position { get; init; }

    public abstract string Readback();

    public abstract string Explanation(Language language);

    protected static string Say(Language language, string english, string german) =>
        Texts.Pick(language, english, german);

    /// <summary>
    /// Only German output replaces EDHI with Hamburg, matched case-insensitively anywhere in the
    /// text; English returns the location unchanged.
    /// </summary>
    protected static string Place(Language language, string location) =>
        language == Language.German
            ? location.Replace("EDHI", "Hamburg", StringComparison.OrdinalIgnoreCase)
            : location;
}

public sealed record ClimbInstruction(string Level, bool IsFlightLevel) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Altitude;

    /// <summary>
    /// Level is text spliced in as given, e.g. "120" as a flight level reads back "Steigen FL120"
    /// and "5000" in feet gives "Steigen auf 5000ft".
    /// </summary>
    public override string Readback() =>
        IsFlightLevel ? $"Steigen FL{Level}" : $"Steigen auf {Level}ft";

    public override string Explanation(Language language) =>
        IsFlightLevel
            ? Say(language, $"Climb to flight level {Level}.", $"Steigen auf Flugfläche {Level}.")
            : Say(language, $"Climb to {Level} feet.", $"Steigen auf {Level} Fuß.");
}

public sealed record DescendInstruction(string Level, bool IsFlightLevel) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Altitude;

    public override string Readback() =>
        IsFlightLevel ? $"Sinken FL{Level}" : $"Sinken auf {Level}ft";

    public override string Explanation(Language language) =>
        IsFlightLevel
            ? Say(language, $"Descend to flight level {Level}.", $"Sinken auf Flugfläche {Level}.")
            : Say(language, $"Descend to {Level} feet.", $"Sinken auf {Level} Fuß.");
}

public sealed record MaintainAltitudeInstruction(string Level, bool IsFlightLevel) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Altitude;

    public override string Readback() =>
        IsFlightLevel ? $"Halten FL{Level}" : $"Halten {Level}ft";

    public override string Explanation(Language language) =>
        IsFlightLevel
            ? Say(language, $"Maintain flight level {Level}.", $"Halten Flugfläche {Level}.")
            : Say(language, $"Maintain {Level} feet.", $"Halten {Level} Fuß.");
}

public sealed record HeadingInstruction(string Heading, TurnDirection Direction) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Vector;

    /// <summary>
    /// Any Direction other than Left or Right falls to the plain form with no turn word.
    /// </summary>
    public override string Readback() =>
        Direction switch
        {
            TurnDirection.Left => $"Flugrichtung Links {Heading}",
            TurnDirection.Right => $"Flugrichtung Rechts {Heading}",
            _ => $"Flugrichtung {Heading}"
        };

    public override string Explanation(Language language) =>
        Direction switch
        {
            TurnDirection.Left => Say(language, $"Turn left heading {Heading}.", $"Links Kurs {Heading}."),
            TurnDirection.Right => Say(language, $"Turn right heading {Heading}.", $"Rechts Kurs {Heading}."),
            _ => Say(language, $"Fly heading {Heading}.", $"Kurs {Heading}.")
        };
}

public sealed record SpeedInstruction(string Knots, string Qualifier) : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Speed;

    public override string Readback() =>
        string.IsNullOrEmpty(Qualifier) ? $"Geschwindigkeit {Knots}kts" : $"Geschwindigkeit {Knots}kts {Qualifier}";

    /// <summary>
    /// Only the exact, case-sensitive values "langsamer" and "schneller" select reduce or increase
    /// wording; null, empty or any other qualifier is explained as maintaining speed, though
    /// Readback still appends a non-empty qualifier, e.g. "Geschwindigkeit 220kts langsamer".
    /// </summary>
    public override string Explanation(Language language) =>
        Qualifier switch
        {
            "langsamer" =>
                Say(language, $"Speed {Knots} knots, reduce.", $"Geschwindigkeit {Knots} Knoten reduzieren."),
            "schneller" =>
                Say(language, $"Increase speed to {Knots} knots.", $"{Knots} Knoten erhöhen."),
            _ =>
                Say(language, $"Speed {Knots} knots, maintain.", $"Geschwindigkeit {Knots} Knoten beibehalten.")
        };
}

public sealed record ResumeOwnNavigationInstruction : AtcInstruction
{
    public override InstructionKind Kind => InstructionKind.Vector;

    /// <summary>
    /// With no fields, readback and explanation are fixed texts.
    /// </summary>
    public override string Readback() => "Eigene Navigation";

    public override string Explanation(Language language) =>
        Say(language, "Resume own navigation.", "Eigene Navigation.");
}
