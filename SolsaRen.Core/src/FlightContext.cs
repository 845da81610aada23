/*
 * Holds a flight's callsign, airports, route and current station and turns them into a German
 * prompt for speech recognition of radio traffic. BuildRecognitionPrompt assembles fixed framing
 * sentences and one optional sentence for each filled field. It also adds the station names from
 * Stationen, which combines a static table keyed by ICAO prefixes of departure and arrival with
 * names built from the airport names. BuildRecognitionPromptAlt produces the same sentences
 * without that station list. The string properties default to empty and Route to an empty list, so
 * optional sentences drop out until set.
 */
using System.Collections.Generic;

namespace SolsaRen.Core;

/// <summary>
/// Flugkontext, der der Spracherkennung des Funkverkehrs mitgegeben wird.
/// </summary>
public sealed class FlightContext
{
    public string Callsign { get; set; } = string.Empty;
    /// <summary>
    /// When non-blank, this is used instead of Callsign in the prompt's callsign sentence.
    /// </summary>
    public string SpokenCallsign { get; set; } = string.Empty;
    public string Departure { get; set; } = string.Empty;
    public string Arrival { get; set; } = string.Empty;
    public string DepartureName { get; set; } = string.Empty;
    public string ArrivalName { get; set; } = string.Empty;
    public IReadOnlyList<string> Route { get; set; } = [];
    public string AircraftType { get; set; } = string.Empty;
    public string CurrentStation { get; set; } = string.Empty;

    /// <summary>
    /// Kontext fuer den Recognition-Prompt: Rufzeichen, Strecke, offizielle Stationsnamen und aktuelle Station.
    /// </summary>
    public string BuildRecognitionPrompt()
    {
        var saetze = new List<string>
        {
            "Luftfahrt-Funkverkehr. Tower, Ground und Vorfeld. Antworten auf Englisch oder Deutsch, wie der Pilot.",
        };
        // SpokenCallsign takes priority over Callsign; when both are blank no callsign sentence is
        // added.
        if (!string.IsNullOrWhiteSpace(SpokenCallsign))
            saetze.Add("Rufzeichen: " + SpokenCallsign + ".");
        else if (!string.IsNullOrWhiteSpace(Callsign))
            saetze.Add("Rufzeichen: " + Callsign + ".");

        // Added when either airport code is set. CodeUndName drops empty parts, so with only
        // Departure "EDDF" set the sentence reads "Flug: EDDF nach .".
        if (!string.IsNullOrWhiteSpace(Departure) || !string.IsNullOrWhiteSpace(Arrival))
            saetze.Add($"Flug: {CodeUndName(Departure, DepartureName)} nach {CodeUndName(Arrival, ArrivalName)}.");

        // Blank entries are filtered before the cap of twelve, so up to twelve real waypoints are
        // kept even when blanks are interspersed.
        var teile = Route.Where(r => !string.IsNullOrWhiteSpace(r)).Select(r => r.Trim()).Take(12).ToList();
        if (teile.Count > 0)
            saetze.Add("Route: " + string.Join(", ", teile) + ".");

        var stationen = Stationen();
        if (stationen is not null && stationen.Count > 0)
            saetze.Add("Offizielle Stationsnamen im Simulator: " + string.Join(", ", stationen) + ".");

        if (!string.IsNullOrWhiteSpace(CurrentStation))
            saetze.Add("Aktuelle Funkstation: " + CurrentStation + ".");

        saetze.Add("Internationalen Namen wie Frankfurt, Doha, Madinah, SkyWay oder Lufthansa richtig transkribieren.");

        return string.Join(' ', saetze);
    }

    /// <summary>
    /// Liste der offiziellen Stationsnamen fuer den Recognition-Prompt, aus dem ICAO-Praefix
    /// von Abflug und Ziel sowie aus deren Namen.
    /// </summary>
    public IReadOnlyList<string> Stationen()
    {
        var namen = new List<string>();
        // Example: Departure "LOWW" matches both "LOWW" and "LO", adding "Wien Radar" and "Wien
        // Tower", then "Wien". "EDDF" matches only "ED". A code shorter than a prefix length skips
        // that length, so an empty code adds nothing.
        foreach (string flughafen in new[] { Departure, Arrival })
        {
            // The four-, three- and two-character prefixes are looked up, longest first, so an
            // airport's own entry comes before its region's. The key is upper-cased and compared
            // ordinally.
            foreach (int laenge in new[] { 4, 3, 2 })
            {
                // The table's keys are upper case and compared ordinally, so the slice must be
                // upper-cased before lookup.
                if (flughafen.Trim().Length >= laenge
                    && StationenJePraefix.TryGetValue(flughafen.Trim()[..laenge].ToUpperInvariant(), out string[]? werte))
                {
                    namen.AddRange(werte);
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(DepartureName))
        {
            string name = DepartureName.Trim();
            // The departure gets Delivery, Ground and Tower, and the arrival below gets Approach
            // and Tower. When both airport names are equal, the two Tower entries collapse into
            // one in the final Distinct.
            namen.AddRange([name + " Delivery", name + " Ground", name + " Tower"]);
        }

        if (!string.IsNullOrWhiteSpace(ArrivalName))
        {
            string name = ArrivalName.Trim();
            namen.AddRange([name + " Approach", name + " Tower"]);
        }

        // Duplicates are removed ignoring case, keeping the first spelling met.
        return namen.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Wie <see cref="BuildRecognitionPrompt"/>, aber ohne die Stationsliste.
    /// </summary>
    public string BuildRecognitionPromptAlt()
    {
        var saetze = new List<string>
        {
            "Luftfahrt-Funkverkehr. Tower, Ground und Vorfeld. Antworten auf Englisch oder Deutsch, wie der Pilot.",
        };
        if (!string.IsNullOrWhiteSpace(SpokenCallsign))
            saetze.Add("Rufzeichen: " + SpokenCallsign + ".");
        else if (!string.IsNullOrWhiteSpace(Callsign))
            saetze.Add("Rufzeichen: " + Callsign + ".");

        if (!string.IsNullOrWhiteSpace(Departure) || !string.IsNullOrWhiteSpace(Arrival))
            saetze.Add($"Flug: {CodeUndName(Departure, DepartureName)} nach {CodeUndName(Arrival, ArrivalName)}.");

        var teile = Route.Where(r => !string.IsNullOrWhiteSpace(r)).Select(r => r.Trim()).Take(12).ToList();
        if (teile.Count > 0)
            saetze.Add("Route: " + string.Join(", ", teile) + ".");

        if (!string.IsNullOrWhiteSpace(CurrentStation))
            saetze.Add("Aktuelle Funkstation: " + CurrentStation + ".");

        saetze.Add("Internationalen Namen wie Frankfurt, Doha, Madinah, SkyWay oder Lufthansa richtig transkribieren.");

        return string.Join(' ', saetze);
    }

    /// <summary>
    /// Trims both parts and drops empty ones, so ("EDDF", "") gives "EDDF" and two blanks give an
    /// empty string.
    /// </summary>
    private static string CodeUndName(string code, string name)
        => string.Join(' ', new[] { code.Trim(), name.Trim() }.Where(t => t.Length > 0));

    /// <summary>Offizielle Stationsnamen je ICAO-Praefix.</summary>
    private static readonly Dictionary<string, string[]> StationenJePraefix = new(StringComparer.Ordinal)
    {
        ["ED"] = ["Langen", "Bremen", "München"],
        ["LO"] = ["Wien"],
        ["OT"] = ["Doha"],
        ["LE"] = ["Madrid"],
        ["LTB"] = ["Istanbul", "Izmir"],
        ["LFMN"] = ["Nice", "Nizza"],
        ["EV"] = ["Riga"],
        ["LFML"] = ["Marseille"],
        ["LH"] = ["Budapest"],
        ["MD"] = ["Santo Domingo"],
        ["UN"] = ["Krasnojarsk", "Novosibirsk"],
        ["UU"] = ["Moskau"],
        ["LG"] = ["Athen"],
        ["LOWW"] = ["Wien Radar", "Wien Tower"],
        ["LY"] = ["Belgrad"],
        ["EE"] = ["Tallinn"],
    };
}
