/*
 * Turns VATSIM and IVAO feed texts into a NetzStand snapshot of pilots, controllers and ATIS
 * records, stamped with the current UTC time. Both entry points walk their arrays through the
 * helpers Elemente, Unterelement, Text, Zahl and Kommazahl. These helpers give empty, default or
 * zero values when a field is missing or has the wrong kind, rather than throwing. ATIS text from
 * either feed goes through AtisAus, which pulls out the information letter, QNH and runways with
 * the generated regular expressions. Malformed JSON throws from JsonDocument.Parse.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>
/// Übersetzt die Rohdaten der Netzwerke in einen
/// <see cref="NetzStand">Stand</see> – als reine Funktionen, ohne Netzzugriff.
/// </summary>
public static partial class NetzLeser
{
    /// <summary>Der Luftdruck im METAR-Wortlaut (<c>Q1013</c> oder <c>QNH 1013</c>).</summary>
    [GeneratedRegex(@"\bQ(?:NH)?\s*(?<q>\d{3,4})\b", RegexOptions.IgnoreCase)]
    private static partial Regex QnhRegex();

    /// <summary>
    /// Verwendete Piste(n) – <c>RWY 22L</c>, auch mehrere
    /// (<c>RUNWAYS 22L AND 22R</c>).
    /// </summary>
    [GeneratedRegex(
        @"\b(?:RWYS?|RUNWAYS?)\s+(?<r>\d{2}[LRC]?)\b(?:\s*(?:AND|/|,)?\s*(?<r>\d{2}[LRC]?)\b)*",
        RegexOptions.IgnoreCase)]
    private static partial Regex RunwayRegex();

    /// <summary>Der Informationsbuchstabe (<c>INFORMATION C</c> oder <c>ATIS C</c>).</summary>
    [GeneratedRegex(@"\bINFORMATION\s+(?<k>[A-Z])\w*\b|\bATIS\s+(?<k>[A-Z])\b", RegexOptions.IgnoreCase)]
    private static partial Regex InformationsBuchstabeRegex();

    /// <summary>VATSIM-Datendatei (<c>v3/vatsim-data.json</c>).</summary>
    public static NetzStand Vatsim(string json)
    {
        // The document is disposed when the method returns, so every value is read into records
        // before then.
        using var dok = JsonDocument.Parse(json);
        var wurzel = dok.RootElement;

        var piloten = new List<NetzPilot>();
        foreach (var p in Elemente(wurzel, "pilots"))
        {
            // A missing or non-object flight_plan becomes default(JsonElement), whose ValueKind is
            // Undefined, so every Text(plan, …) below yields an empty string.
            var plan = p.TryGetProperty("flight_plan", out var fp) && fp.ValueKind == JsonValueKind.Object
                ? fp : default;
            // The feed has no ground flag and its altitude is above sea level, so the ground
            // speed decides: below 40 knots the pilot is on the ground.
            var fahrt = Zahl(p, "groundspeed");
            // Zahl has already rounded the speed, so a groundspeed of 39.6 becomes 40 and that
            // pilot counts as airborne.
            piloten.Add(new NetzPilot(
                Text(p, "callsign"), Kommazahl(p, "latitude"), Kommazahl(p, "longitude"),
                fahrt, Zahl(p, "altitude"), fahrt < 40,
                Text(plan, "aircraft_short"), Text(plan, "departure"), Text(plan, "arrival"),
                Text(plan, "route"), Text(plan, "remarks")));
        }

        var lotsen = new List<NetzLotse>();
        foreach (var l in Elemente(wurzel, "controllers"))
        {
            var rufzeichen = Text(l, "callsign");
            var frequenz = Text(l, "frequency");
            // Platzhalterfrequenzen 199.99x auslassen
            if (rufzeichen.Length > 0 && frequenz.Length > 0 && !frequenz.StartsWith("199.99", StringComparison.Ordinal))
                lotsen.Add(new NetzLotse(rufzeichen, Frequenz(frequenz), TypAus(rufzeichen),
                    null, null));
        }

        var atis = new List<NetzAtis>();
        foreach (var a in Elemente(wurzel, "atis"))
        {
            var rufzeichen = Text(a, "callsign");
            // The lines of text_atis are joined with spaces; a missing array gives an empty text.
            var text = string.Join(' ', Elemente(a, "text_atis").Select(e => e.GetString() ?? string.Empty));
            var flughafen = Text(a, "atis_code");
            // The airport is the first four characters of the callsign ("EDDF_ATIS" gives "EDDF").
            // atis_code goes to AtisAus as the identifier, so a letter there wins over the regex.
            // The with expression replaces the empty Callsign that AtisAus returns.
            if (rufzeichen.Length >= 4)
                atis.Add(AtisAus(rufzeichen[..4], flughafen, text) with { Callsign = rufzeichen });
        }

        // The time is when the text was parsed, not a timestamp taken from the feed.
        return new NetzStand(Netz.Vatsim, DateTime.UtcNow, piloten, lotsen, atis);
    }

    /// <summary>IVAO-Datendatei (<c>whazzup</c>).</summary>
    public static NetzStand Ivao(string json)
    {
        using var dok = JsonDocument.Parse(json);
        // whazzup nests pilots and atcs under clients; if that is missing, Unterelement returns
        // default and both loops see no elements.
        var daten = Unterelement(dok.RootElement, "clients");

        var piloten = new List<NetzPilot>();
        foreach (var p in Elemente(daten, "pilots"))
        {
            // Without lastTrack, position and speeds read as 0 and onGround as false.
            var position = Unterelement(p, "lastTrack");
            var plan = Unterelement(p, "flightPlan");
            piloten.Add(new NetzPilot(
                Text(p, "callsign"), Kommazahl(position, "latitude"), Kommazahl(position, "longitude"),
                Zahl(position, "groundspeed"), Zahl(position, "altitude"),
                position.ValueKind == JsonValueKind.Object && position.TryGetProperty("onGround", out var g)
                    && g.ValueKind == JsonValueKind.True,
                Text(plan, "aircraftId"), Text(plan, "departureId"), Text(plan, "arrivalId"),
                Text(plan, "route"), Text(plan, "remarks")));
        }

        var lotsen = new List<NetzLotse>();
        var atis = new List<NetzAtis>();
        foreach (var lotse in Elemente(daten, "atcs"))
        {
            var rufzeichen = Text(lotse, "callsign");
            var sitzung = Unterelement(lotse, "atcSession");
            var position = Unterelement(lotse, "lastTrack");
            // IVAO sends the frequency as a JSON number; it gets the same three-decimal format as
            // Frequenz (124.85 gives "124.850"). Entries without a session or numeric frequency
            // are skipped here but still checked for ATIS below.
            if (sitzung.ValueKind == JsonValueKind.Object && sitzung.TryGetProperty("frequency", out var mhz)
                && mhz.ValueKind == JsonValueKind.Number && rufzeichen.Length > 0)
            {
                lotsen.Add(new NetzLotse(rufzeichen, mhz.GetDouble().ToString("000.000", CultureInfo.InvariantCulture), TypAus(rufzeichen),
                    position.ValueKind == JsonValueKind.Object ? Kommazahl(position, "latitude") : null,
                    position.ValueKind == JsonValueKind.Object ? Kommazahl(position, "longitude") : null));
            }

            // Only the first non-empty ATIS per four-letter prefix is kept; later stations for the
            // same airport are dropped, whereas the VATSIM path keeps them all.
            var segment = Unterelement(lotse, "atis");
            if (segment.ValueKind == JsonValueKind.Object && rufzeichen.Length >= 4)
            {
                var text = string.Join(' ', Elemente(segment, "lines").Select(e => e.GetString() ?? string.Empty));
                if (text.Length > 0 && !atis.Any(a => a.Flughafen == rufzeichen[..4]))
                    atis.Add(AtisAus(rufzeichen[..4], Text(segment, "aphonetic"), text) with { Callsign = rufzeichen });
            }
        }

        return new NetzStand(Netz.Ivao, DateTime.UtcNow, piloten, lotsen, atis);
    }

    /// <summary>Ein Satz ATIS-Wortlaut mit Luftdruck, Pisten und Informationsbuchstabe.</summary>
    private static NetzAtis AtisAus(string flughafen, string kennung, string text)
    {
        char informationsbuchstabe;
        // A letter at the start of the feed's identifier takes precedence; otherwise the text is
        // searched, and '?' stands for neither.
        if (kennung.Length > 0 && char.IsLetter(kennung[0]))
        {
            informationsbuchstabe = char.ToUpperInvariant(kennung[0]);
        }
        else
        {
            var k = InformationsBuchstabeRegex().Match(text);
            // "INFORMATION CHARLIE" captures "C", because \w* consumes the rest of the word.
            informationsbuchstabe = k.Success ? char.ToUpperInvariant(k.Groups["k"].Value[0]) : '?';
        }

        string qnh;
        var druck = QnhRegex().Match(text);
        // Leading zeros are dropped, so "Q0998" gives "998" and "QNH 1013" gives "1013"; no match
        // gives an empty string.
        qnh = druck.Success ? druck.Groups["q"].Value.TrimStart('0') : string.Empty;

        // One match can capture several runways through the repeated group r. All captures are
        // flattened, uppercased, deduplicated and capped at three, so "RUNWAYS 22l AND 22R" gives
        // "22L/22R".
        var pisten = RunwayRegex().Matches(text)
            .SelectMany(m => m.Groups["r"].Captures.Select(c => c.Value.ToUpperInvariant()))
            .Distinct().Take(3);

        // The airport is uppercased here; Callsign stays empty for the caller to set.
        return new NetzAtis(
            flughafen.ToUpperInvariant(), informationsbuchstabe, qnh,
            string.Join('/', pisten), text, string.Empty);
    }

    /// <summary>Die Art der Station (<c>STR_DUB_A_APP</c> → <c>APP</c>).</summary>
    public static string TypAus(string callsign)
        => callsign.Split('_').LastOrDefault()?.ToUpperInvariant() ?? string.Empty;

    // --- kleine Hilfen ------------------------------------------------------

    /// <summary>Frequenz mit drei Nachkommastellen: <c>124.850</c> statt <c>124.85</c>.</summary>
    private static string Frequenz(string roh)
        => double.TryParse(roh, NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz)
            ? mhz.ToString("000.000", CultureInfo.InvariantCulture)
            : roh;

    /// <summary>
    /// An empty sequence comes back when kern is not an object or the field is missing or not an
    /// array, so the loops simply do nothing.
    /// </summary>
    private static IEnumerable<JsonElement> Elemente(JsonElement kern, string feld)
        => kern.ValueKind == JsonValueKind.Object && kern.TryGetProperty(feld, out var e)
            && e.ValueKind == JsonValueKind.Array ? e.EnumerateArray() : [];

    /// <summary>
    /// Any kind of element is returned when present, so callers still check for Object; if absent,
    /// default has ValueKind Undefined.
    /// </summary>
    private static JsonElement Unterelement(JsonElement kern, string feld)
        => kern.ValueKind == JsonValueKind.Object && kern.TryGetProperty(feld, out var e)
            ? e : default;

    /// <summary>
    /// Strings are trimmed, and numbers come back as their raw JSON text (1234 gives "1234"). Any
    /// other kind gives an empty string.
    /// </summary>
    private static string Text(JsonElement kern, string feld)
        => kern.ValueKind == JsonValueKind.Object && kern.TryGetProperty(feld, out var e)
            ? e.ValueKind switch { JsonValueKind.String => e.GetString()?.Trim() ?? string.Empty, JsonValueKind.Number => e.GetRawText(), _ => string.Empty }
            : string.Empty;

    /// <summary>
    /// Math.Round rounds halves to even, so 39.5 gives 40 and 40.5 also gives 40.
    /// </summary>
    private static int Zahl(JsonElement kern, string feld)
        => kern.ValueKind == JsonValueKind.Object && kern.TryGetProperty(feld, out var e)
            && e.ValueKind == JsonValueKind.Number
        ? (int)Math.Round(e.GetDouble()) : 0;

    /// <summary>
    /// Missing coordinates become 0, which places such a pilot at 0/0.
    /// </summary>
    private static double Kommazahl(JsonElement kern, string feld)
        => kern.ValueKind == JsonValueKind.Object && kern.TryGetProperty(feld, out var e)
            && e.ValueKind == JsonValueKind.Number ? e.GetDouble() : 0;
}
