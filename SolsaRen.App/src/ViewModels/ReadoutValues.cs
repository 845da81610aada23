using SolsaRen.Core;

namespace SolsaRen.App.ViewModels;

// Die Wertekacheln eines Funkspruchs: die geparsten Anweisungen in Wertekacheln
// überführen – in der Sprechfolge dessen, was gesagt wurde.
public static class ReadoutValues
{
    private const int MaxTiles = 4; // die Leiste fasst höchstens vier Kacheln

    /// <summary>
    /// Tiles follow spoken order by position; instructions without a tile are dropped before the
    /// four-tile cap, so they take no slot.
    /// </summary>
    public static IReadOnlyList<ReadoutValue> From(ParsedTransmission parsed)
        => parsed.UsableInstructions
                 .OrderBy(instruction => instruction.Position)
                 .Select(Map)
                 .OfType<ReadoutValue>()
                 .Take(MaxTiles)
                 .ToList();

    // Symbole sind reine Form: Farbe kodiert nie allein, der Text trägt Label, Wert und Einheit.
    private const string Runter = "↓";
    private const string Rauf = "↑";
    private const string Gleich = "≡";
    private const string Schnell = "»";
    private const string Richtung = "➤";
    private const string Kennung = "▣";
    private const string Druck = "◍";
    private const string Funk = "((·))";

    /// <summary>
    /// Only a frequency change that carries a frequency gets a tile; other unmapped instructions
    /// return null and are filtered out.
    /// </summary>
    private static ReadoutValue? Map(AtcInstruction instruction) => instruction switch
    {
        DescendInstruction descend => Altitude(Texts.Current["KachelSinken"], descend.Level, descend.IsFlightLevel, Runter),
        ClimbInstruction climb => Altitude(Texts.Current["KachelSteigen"], climb.Level, climb.IsFlightLevel, Rauf),
        MaintainAltitudeInstruction maintain => Altitude(Texts.Current["KachelHalten"], maintain.Level, maintain.IsFlightLevel, Gleich),
        // Geschwindigkeit in Knoten – die Funksprachregel, unabhängig von der Interface-Einheit.
        SpeedInstruction speed => new ReadoutValue(Texts.Current["KachelSpeed"], string.Empty, speed.Knots, "kt", Schnell),
        HeadingInstruction heading => new ReadoutValue(Texts.Current["KachelKurs"], string.Empty, heading.Heading, "°", Richtung),
        SquawkInstruction squawk => new ReadoutValue("SQUAWK", string.Empty, squawk.Code, string.Empty, Kennung),
        QnhInstruction qnh => new ReadoutValue(Texts.Current["KachelQnh"], string.Empty, qnh.Value, qnh.IsInchesOfMercury ? "inHg" : "hPa", Druck),
        FrequencyChangeInstruction freq when freq.Frequency.Length > 0 =>
            new ReadoutValue(freq.Station.Length > 0 ? freq.Station.ToUpperInvariant() : Texts.Current["KachelFrequenz"], string.Empty, freq.Frequency, string.Empty, Funk),
        _ => null
    };

    // Höhe: als Flightlevel gesprochene Höhen mit der ICAO-Kurzform „FL“, sonst in Fuß.
    private static ReadoutValue Altitude(string label, string level, bool isFlightLevel, string symbol)
        => isFlightLevel
            ? new ReadoutValue(label, "FL", level, string.Empty, symbol)
            : new ReadoutValue(label, string.Empty, level, "ft", symbol);
}
