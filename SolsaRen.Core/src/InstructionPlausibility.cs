/*
 * Checks parsed radio instructions against fixed numeric ranges so that misheard values can be
 * rejected, and condenses a flight's radio log into summary figures. IsPlausible picks one range
 * check by instruction type. Each check parses with the invariant culture, and the integer parses
 * use NumberStyles.None, so signs, spaces and separators make a value implausible. FlugBilanz.Aus
 * keeps only entries addressed to us and sorts them by time. From those it derives counts, a mean
 * readback score and the span between the first and last call, which FunkzeitText then formats.
 */
using System.Globalization;

namespace SolsaRen.Core;

/// <summary>
/// Prüft PARSIERTE Anweisungen auf Plausibilität – gegen Fehler der Stimm-/Sprach-
/// Erkennung.
/// </summary>
public static class InstructionPlausibility
{
    /// <summary>
    /// Instruction types not matched below fall to the discard arm and always count as plausible.
    /// </summary>
    public static bool IsPlausible(AtcInstruction instruction)
    {
        return instruction switch
        {
            ClimbInstruction altitudeInstruction => IsPlausibleAltitude(altitudeInstruction.Level, altitudeInstruction.IsFlightLevel),
            DescendInstruction altitudeInstruction => IsPlausibleAltitude(altitudeInstruction.Level, altitudeInstruction.IsFlightLevel),
            MaintainAltitudeInstruction altitudeInstruction => IsPlausibleAltitude(altitudeInstruction.Level, altitudeInstruction.IsFlightLevel),
            HeadingInstruction headingInstruction => IsPlausibleHeading(headingInstruction.Heading),
            SpeedInstruction speedInstruction => IsPlausibleKnots(speedInstruction.Knots),
            SquawkInstruction squawkInstruction => IsPlausibleTransponderCode(squawkInstruction.Code),
            QnhInstruction qnhInstruction => IsPlausibleQnh(qnhInstruction.Value, qnhInstruction.IsInchesOfMercury),
            FrequencyChangeInstruction contactInstruction => IsPlausibleFrequency(contactInstruction.Frequency),
            TakeoffClearanceInstruction airportInstruction => IsPlausibleRunway(airportInstruction.Runway),
            LandingClearanceInstruction airportInstruction => IsPlausibleRunway(airportInstruction.Runway),
            LineUpAndWaitInstruction airportInstruction => IsPlausibleRunway(airportInstruction.Runway),
            ApproachClearanceInstruction airportInstruction => IsPlausibleRunway(airportInstruction.Runway),
            _ => true
        };
    }

    private static bool IsPlausibleAltitude(string level, bool isFlightLevel)
    {
        // NumberStyles.None accepts digits only, so "350" parses while "-350", " 350" or "3,500"
        // fail.
        if (!int.TryParse(level, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
        {
            return false;
        }

        // Flight levels run from 10 to 600, and feet from 100 to 30000 in whole hundreds, so
        // "4500" passes and "4550" fails.
        return isFlightLevel ? value >= 10 && value <= 600 : value >= 100 && value <= 30000 && value % 100 == 0;
    }

    private static bool IsPlausibleHeading(string heading)
    {
        // A heading of 0 is rejected, so north must arrive as 360.
        return int.TryParse(heading, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
               && value is >= 1 and <= 360;
    }

    private static bool IsPlausibleKnots(string knots)
    {
        return int.TryParse(knots, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
               && value is >= 60 and <= 400;
    }

    private static bool IsPlausibleTransponderCode(string code)
    {
        // Transponder digits are octal, so "7700" passes and "7800" fails, as do codes of any
        // other length.
        return code.Length == 4 && code.All(c => c is >= '0' and <= '7');
    }

    /// Hektopascal im Bereich 900–1085 hPa, Inch of Mercury im Bereich 27.00–31.50 inHg.
    private static bool IsPlausibleQnh(string value, bool isInchesOfMercury)
    {
        // Inches are parsed as a decimal, as in "29.92", while hectopascals must be a whole
        // number, so "1013.2" fails.
        return isInchesOfMercury
            ? double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var inHg) && inHg is >= 27.0 and <= 31.5
            : int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var hPa) && hPa is >= 900 and <= 1085;
    }

    /// VHF-Band der meisten Lufträume: 118.0–137.0 MHz.
    private static bool IsPlausibleFrequency(string frequency)
    {
        // The invariant culture expects a dot, so "121.5" passes and "121,5" fails.
        return !string.IsNullOrWhiteSpace(frequency)
               && double.TryParse(frequency, NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz)
               && mhz is >= 118.0 and <= 137.0;
    }

    /// Bahn-Bezeichnung 01–36 mit optionalem Parallelbahn-Suffix L/C/R. Leer ist plausibel.
    private static bool IsPlausibleRunway(string runway)
    {
        if (string.IsNullOrWhiteSpace(runway))
        {
            return true;
        }

        // "09L" trims to "09", which parses as 9 and lies within 1–36.
        var numericPart = runway.TrimEnd('L', 'C', 'R', 'l', 'c', 'r');
        return int.TryParse(numericPart, NumberStyles.None, CultureInfo.InvariantCulture, out var designator)
               && designator is >= 1 and <= 36;
    }
}

/// <summary>Ein Funkspruch-Eintrag für die Bilanz eines Fluges.</summary>
public sealed record BilanzEintrag(
    DateTime Zeit,
    bool AnUns,
    int Anweisungen,
    string Frequenz,
    // Readback-Ergebnis in Prozent; null = nicht geprüft.
    int? ReadbackProzent,
    bool ImSimGestellt = false);

/// <summary>Zusammenfassung eines Fluges.</summary>
public sealed record FlugBilanz(
    int SpruecheAnUns,
    int Anweisungen,
    int Frequenzen,
    // Wie viele Readbacks (Pilotenantworten) geprüft wurden.
    int GepruefteReadbacks,
    // Mittelwert über alle geprüften Readbacks 0–100; null, wenn keine geprüft wurden.
    int? ReadbackProzent,
    // Anzahl der im Simulator gestellten Sprüche.
    int ImSimGestellt,
    TimeSpan Funkzeit)
{
    /// <summary>
    /// A summary has content only if at least one entry was addressed to us.
    /// </summary>
    public bool HatInhalt => SpruecheAnUns > 0;

    /// <summary>
    /// The sequence is enumerated once here, and all further figures come from the filtered list.
    /// </summary>
    public static FlugBilanz Aus(IEnumerable<BilanzEintrag> eintraege)
    {
        // Sorting by time makes the first and last elements the earliest and latest calls for
        // Funkzeit.
        var anUns = eintraege.Where(d => d.AnUns).OrderBy(d => d.Zeit).ToList();
        var geprueft = anUns
            .Where(d => d.ReadbackProzent is not null)
            .Select(d => d.ReadbackProzent!.Value)
            .ToList();
        // Blank frequencies are skipped, and Distinct compares strings exactly, so "121.5" and
        // "121.50" count as two.
        var frequenzen = anUns
            .Select(d => d.Frequenz)
            .Where(d => !string.IsNullOrWhiteSpace(d))
            .Distinct()
            .Count();

        // Math.Round uses banker's rounding by default, so scores of 80 and 85 average 82.5 and
        // give 82. With fewer than two calls, Funkzeit is zero.
        return new FlugBilanz(
            SpruecheAnUns: anUns.Count,
            Anweisungen: anUns.Sum(d => d.Anweisungen),
            Frequenzen: frequenzen,
            GepruefteReadbacks: geprueft.Count,
            ReadbackProzent: geprueft.Count == 0 ? null : (int)Math.Round(geprueft.Average()),
            ImSimGestellt: anUns.Count(d => d.ImSimGestellt),
            Funkzeit: anUns.Count < 2
                ? TimeSpan.Zero
                : anUns[^1].Zeit - anUns[0].Zeit);
    }

    /// Die Funkzeit eines Fluges als lesbarer Text.
    public string FunkzeitText =>
        Funkzeit.TotalMinutes < 1
            ? "weniger als eine Minute"
            : Funkzeit.TotalHours < 1
                ? $"{(int)Funkzeit.TotalMinutes} Minuten"
                : $"{(int)Funkzeit.TotalHours} Stunden und {Funkzeit.Minutes:00} Minuten";
}
