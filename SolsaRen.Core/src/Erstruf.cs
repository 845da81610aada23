using System.Globalization;

namespace SolsaRen.Core;

/// <summary>
/// Der Erstanruf eines Piloten bei einer neuen Station.
/// </summary>
public static class Erstruf
{
    /// <summary>
    /// Vertical speeds below 300 fpm in either direction count as level flight.
    /// </summary>
    private const double SteigSchwelleFpm = 300;

    /// <summary>
    /// Baut den Erstanruf aus dem letzten Frequenzwechsel des Funkspruchs.
    /// Kein Erstanruf bei fehlendem Frequenzwechsel oder reinem Mithoeren.
    /// </summary>
    public static string? NachWechsel(
        ParsedTransmission funkspruch, AtcInstruction? freigabe, FlightContext flug, Flugzustand? zustand)
    {
        // When one transmission holds several frequency changes, the last one decides the station
        // called.
        FrequencyChangeInstruction? uebergabe = funkspruch.UsableInstructions
            .OfType<FrequencyChangeInstruction>().LastOrDefault();
        if (uebergabe is null || uebergabe.MonitorOnly)
            return null;

        var teile = new List<string>();

        // Station, callsign and altitude are each left out when empty, and the rest are joined
        // with ", "; with none of them the result is an empty string, not null.
        if (!string.IsNullOrWhiteSpace(uebergabe.Station))
            teile.Add(StationAussprechen(uebergabe.Station.Trim()));

        string callsign = Callsign(flug);
        if (callsign.Length > 0) teile.Add(callsign);

        string? hoehe = Hoehe(freigabe, zustand);
        if (hoehe?.Length > 0) teile.Add(hoehe);

        return string.Join(", ", teile);
    }

    /// <summary>
    /// Freigabeanfrage an die Abflugstation; null ohne Zielflughafen oder Rufzeichen.
    /// </summary>
    public static string? Freigabe(FlightContext flug, char? atis)
    {
        if (string.IsNullOrWhiteSpace(flug.Arrival) || Callsign(flug).Length == 0) return null;

        // A missing departure name leaves the bare station name instead of a call without a
        // station.
        string abflug = string.IsNullOrWhiteSpace(flug.DepartureName) ? "Delivery" : flug.DepartureName.Trim() + " Delivery";
        var text = $"{abflug}, {Callsign(flug)}, request clearance to {flug.Arrival.Trim().ToUpperInvariant()}";

        // Non-letter ATIS codes are ignored rather than spelled.
        if (atis is { } kennung && char.IsLetter(kennung))
            text += ", information " + StationAussprechen(NatoAlphabet.ToWord(char.ToUpperInvariant(kennung)));

        return text;
    }

    /// <summary>Hoehenangabe aus Freigabe und aktuellem Flugzustand.</summary>
    public static string? Hoehe(AtcInstruction? freigabe, Flugzustand? zustand)
    {
        var (level, isFlightLevel, befehl) = freigabe switch
        {
            ClimbInstruction steigen   => (steigen.Level, steigen.IsFlightLevel, "climbing"),
            DescendInstruction sinken  => (sinken.Level, sinken.IsFlightLevel, "descending"),
            MaintainAltitudeInstruction halte => (halte.Level, halte.IsFlightLevel, "maintaining"),
            _                          => (string.Empty, false, string.Empty),
        };

        // Non-flight-level targets go through the thousands formatter, so "5000" becomes "5,000".
        string ziel = level.Length == 0
            ? string.Empty
            : isFlightLevel ? "flight level " + level : Tausender(level) + " feet";

        // On the ground, or without simulator data, only the cleared target is stated.
        if (zustand is null || zustand.AmBoden)
            return ziel.Length == 0? string.Empty : befehl + " " + ziel;

        // With a clearance, its flight-level flag decides the format; without one, 10000 ft
        // pressure altitude is the switch. Example: 23456 ft pressure altitude gives "flight level 235"; 4560
        // ft altitude rounds to "4600", shown "4,600 feet".
        string aktuell = (level.Length > 0 ? isFlightLevel : zustand.DruckhoeheFuss >= 10000)
            ? "flight level " + Math.Round(zustand.DruckhoeheFuss / 100).ToString("0", CultureInfo.InvariantCulture)
            : Tausender((Math.Round(zustand.HoeheFuss / 100) * 100).ToString(CultureInfo.InvariantCulture)) + " feet";

        if (Math.Abs(zustand.SteigrateFpm) < SteigSchwelleFpm)
            return "level " + aktuell;

        string richtung = zustand.SteigrateFpm > 0 ? "climbing" : "descending";
        return ziel.Length == 0? $"passing {aktuell}, {richtung}" : $"passing {aktuell}, {richtung} {ziel}";
    }

    private static string Callsign(FlightContext flug)
        => (string.IsNullOrWhiteSpace(flug.SpokenCallsign) ? flug.Callsign : flug.SpokenCallsign).Trim();

    private static string Tausender(string wert)
    {
        // Values that are not integers, or are below 1000, pass through unchanged.
        if (!int.TryParse(wert, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nummer) || nummer < 1000)
            return wert;
        return nummer.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only the first letter of each word is upper-cased; the rest keeps its case, and repeated
    /// spaces collapse.
    /// </summary>
    private static string StationAussprechen(string station) => string.Join(' ', station.Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(w => w.Length == 0? w
            : char.ToUpperInvariant(w[0]) + w[1..]));
}
