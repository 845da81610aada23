/*
 * Turns ATC callsigns into spoken text. Input is first normalized, then matched against a pattern:
 * two or three letters, then a one-to-four digit flight number with an optional suffix letter.
 * When the letters are a key of the airline table, the airline's name is spoken, followed by the
 * flight number digit by digit. Otherwise every digit and letter of the whole callsign is spelled.
 * The other helpers reuse the same normalization and pattern, and one pulls a callsign out of an
 * application window title.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>
/// Aufloesung von ATC-Rufzeichen in ihre gesprochene Form.
/// </summary>
public static class CallsignResolver
{
    /// <summary>Rufzeichen in gesprochene Form.</summary>
    public static string ToSpoken(string? callsign)
    {
        // Null, blank or whitespace-only input is empty after normalization and yields an empty
        // string instead of a spelled result.
        string cs = Normalize(callsign);
        if (cs.Length == 0)
            return string.Empty;

        // Example: "dlh123a" normalizes to "DLH123A". The ICAO group takes "DLH" and the number
        // group "123A", giving "Lufthansa - one two three" plus the NatoAlphabet word for A. An
        // unlisted code such as "XYZ12" falls through and is spelled whole.
        Match m = AirlineCallsign.Match(cs);
        if (m.Success && Airlines.TryGetValue(m.Groups["icao"].Value, out string? airline))
            return airline + " - " + SpellDigits(m.Groups["number"].Value);

        return SpellDigits(cs);
    }

    public static bool KnowsAirline(string? callsign)
    {
        // True only when the pattern matches and its letter group is a table key; a well-formed
        // callsign with an unlisted code returns false here, while IsAirlineCallsign still accepts
        // it.
        Match m = AirlineCallsign.Match(Normalize(callsign));
        return m.Success && Airlines.ContainsKey(m.Groups["icao"].Value);
    }

    public static bool IsAirlineCallsign(string? callsign)
        => AirlineCallsign.IsMatch(Normalize(callsign));

    /// <summary>Nur die Flugnummer des Rufzeichens.</summary>
    public static string FlightNumber(string? callsign)
    {
        // Returns the digits plus any suffix letter, e.g. "123A" for "DLH123A", and an empty
        // string when the callsign does not fit the pattern.
        Match m = AirlineCallsign.Match(Normalize(callsign));
        return m.Success? m.Groups["number"].Value: string.Empty;
    }

    /// <summary>
    /// Only space-dash-space separators are removed, with either an em dash or a hyphen. Any other
    /// inner space stays, so "DLH 123" fails the anchored pattern and is spelled character by
    /// character.
    /// </summary>
    private static string Normalize(string? callsign)
        => (callsign ?? string.Empty)
            .Replace(" — ", string.Empty)
            .Replace(" - ", string.Empty)
            .Trim()
            .ToUpperInvariant();

    /// <summary>
    /// Characters that are neither ASCII digits nor ASCII letters, such as spaces or punctuation,
    /// are dropped without a word.
    /// </summary>
    private static string SpellDigits(string digits)
    {
        var words = new List<string>();
        foreach (char c in digits)
        {
            if (char.IsAsciiDigit(c))
                words.Add(Digits[c - '0']);
            else if (char.IsAsciiLetter(c))              // Suffixbuchstabe, z.B. "12A"
                words.Add(NatoAlphabet.ToWord(c));
        }
        return string.Join(' ', words);
    }

    /// <summary>
    /// Versucht, ein Rufzeichen aus dem Fenstertitel einer Anwendung zu lesen; sonst null.
    /// </summary>
    public static string? ExtractFromWindowTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
            return null;

        // The title is upper-cased first, so the marker text matches in any case. The callsign is
        // the run of three to eight letters or digits after the dash, so a longer token yields
        // only its first eight characters.
        Match m = Regex.Match(title.ToUpperInvariant(), @"VATSIM CONNECTED\s*-\s*([A-Z0-9]{3,8})");
        if (!m.Success)
            return null;

        string callsign = m.Groups[1].Value;
        if (callsign.Length < 3 || callsign.Length > 8)
            return null;

        return callsign;
    }

    /// <summary>
    /// Both ends are anchored, so the whole normalized callsign must fit. The ICAO group takes at
    /// most three letters, and the number must then start with a digit.
    /// </summary>
    private static readonly Regex AirlineCallsign = new(@"^(?<icao>[A-Z]{2,3})(?<number>\d{1,4}[A-Z]?)$", RegexOptions.Compiled);

    /// <summary>
    /// Lookup ignores case; the keys are the airlines' ICAO codes.
    /// </summary>
    private static readonly Dictionary<string, string> Airlines = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AAL"] = "American", ["ACA"] = "Air Canada", ["AFR"] = "Air France", ["AIC"] = "Air India",
        ["AMX"] = "Aeromexico", ["ANA"] = "All Nippon", ["ASA"] = "Alaska",
        ["AZU"] = "Azul",       ["BAW"] = "Speedbird", ["BEL"] = "Brussels Air", ["BGH"] = "Beacon Air",
        ["CAL"] = "China Airlines", ["CAO"] = "Air China", ["CAV"] = "Cave Creek", ["CES"] = "China Eastern",
        ["CFG"] = "Condor",     ["CHE"] = "Chelan",
        ["CPA"] = "Cathay", ["DAH"] = "Dynamic Aviation",
        ["DAL"] = "Delta",      ["DLA"] = "Dolly", ["ETD"] = "Etihad", ["ETH"] = "Ethiopian", ["ELY"] = "Electric Sky",
        ["EDV"] = "Endeavor",   ["EJA"] = "Executive Jet Management",
        ["EVA"] = "Evergreen",  ["EZY"] = "Easy", ["EWG"] = "Eurowings",
        ["ENY"] = "Envoy",      ["ESK"] = "Eskimo Air", ["FFT"] = "Frontier",
        ["GEC"] = "Lufthansa Cargo", ["ACL"] = "AeroLease",
        ["GJS"] = "Gojet",      ["GWI"] = "Gold Coast", ["HAL"] = "Hawaiian",
        ["HZN"] = "Horizon Air",
        ["IBE"] = "Iberia",     ["JBU"] = "Jetblue",    ["JNT"] = "Jade Cargo",
        ["JST"] = "Jetstream",  ["KAC"] = "Kuwait",     ["KLM"] = "KLM",
        ["KZR"] = "Air Astana",
        ["LAN"] = "LATAM",      ["DLH"] = "Lufthansa", ["LHA"] = "Business Air", ["LOT"] = "Lot polish",
        ["MWW"] = "Swiss",      ["MSR"] = "Egyptair",
        ["MXD"] = "Aeromexpress", ["NAX"] = "Nordic Star", ["NCA"] = "Nippon Cargo",
        ["NKS"] = "Spirit",     ["NYL"] = "Nova Air",   ["NWA"] = "Northwest", ["NWC"] = "Nippon",
        ["PAL"] = "Philippines", ["PDT"] = "Pacific Dawn", ["PDW"] = "Polar Air",
        ["QCH"] = "Quest",      ["QFA"] = "Qantas", ["QTR"] = "Qatari",
        ["RJA"] = "Royal Jordanian", ["ROH"] = "Rep of Korea",
        ["RPA"] = "Republic",
        ["SAS"] = "Scandinavian",
        ["SKU"] = "Skypower", ["SKW"] = "Skywest",
        ["SLK"] = "Salmi",    ["SNC"] = "Servant Air", ["SNB"] = "New Century",
        ["SPU"] = "Superior Air",
        ["SWA"] = "Southwest",  ["SWR"] = "Swiss Team",   ["SZK"] = "Skyways",
        ["TAR"] = "Tunisair", ["TAY"] = "Tiger",   ["TID"] = "Trans Island",
        ["TSC"] = "Air Transat", ["TRA"] = "Travel Air",
        ["TVX"] = "Triax",      ["UAE"] = "Emirates",   ["UAL"] = "United",
        ["UPS"] = "UPS",        ["VIR"] = "Virgin",
        ["VTI"] = "Vistara",    ["WJA"] = "Westjet",
    };

    // Telefonie-Ziffern.
    private static readonly string[] Digits =
        ["zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine"];
}
