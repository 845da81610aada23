using System.Globalization;
using System.Text.Json;

namespace SolsaRen.Core;

/// <summary>Liest ein Simbrief-OFP im JSON-Format.</summary>
public static class SimbriefLeser
{
    /// <summary>Wie viele Punkte der Anzeige reichen — was laenger ist, wird gekuerzt gezeigt.</summary>
    public const int MaxRoute = 12;

    /// <summary>Liest ein Simbrief-JSON; wirft <seealso cref="SimbriefFehler"/>, wenn seine Fehlermeldung dastand.</summary>
    public static SimbriefPlan Lies(string json)
    {
        // Parsing sits outside the using so malformed JSON surfaces as SimbriefFehler rather than
        // JsonException; the document is only disposed once it exists.
        JsonDocument document;
        try { document = JsonDocument.Parse(json); }
        catch (JsonException) { throw new SimbriefFehler(Zeichenfolgen.OfpKeinGueltigesJson); }

        using (document)
        {
            JsonElement wurzel = document.RootElement;
            // A missing fetch block or status yields an empty string, which counts as no error.
            string fehler = Text(Element(wurzel, "fetch"), "status");
            // Any non-empty status other than the success text aborts; the error prefix is cut off.
            if (fehler.Length > 0 && !fehler.Equals(Zeichenfolgen.Erfolg, StringComparison.OrdinalIgnoreCase))
                throw new SimbriefFehler(fehler.StartsWith(Zeichenfolgen.FehlerPraefix, StringComparison.OrdinalIgnoreCase)
                    ? fehler[Zeichenfolgen.FehlerPraefix.Length..].Trim()
                    : fehler);

            JsonElement allgemein = Element(wurzel, "general");
            JsonElement abflug = Element(wurzel, "origin");
            JsonElement ziel = Element(wurzel, "destination");

            // The ATC callsign is preferred. Airline code plus flight number is only a fallback,
            // e.g. "DLH" and "400" give "DLH400".
            string rufzeichen = Text(Element(wurzel, "atc"), "callsign");
            if (rufzeichen.Length == 0)
                rufzeichen = Text(allgemein, "icao_airline") + Text(allgemein, "flight_number");

            string start = Text(abflug, "icao_code").ToUpperInvariant();
            string zielort = Text(ziel, "icao_code").ToUpperInvariant();
            // The plan is rejected only when all three are empty, so a plan with just a callsign
            // still passes.
            if (start.Length == 0 && zielort.Length == 0 && rufzeichen.Length == 0)
                throw new SimbriefFehler(Zeichenfolgen.OfpHatKeinenFlug);

            return new SimbriefPlan(
                rufzeichen.ToUpperInvariant(),
                start, Ortsname(Text(abflug, "name")),
                zielort, Ortsname(Text(ziel, "name")),
                Text(Element(wurzel, "aircraft"), "icao_code").ToUpperInvariant(),
                Route(Element(Element(wurzel, "navlog"), "fix")));
        }
    }

    /// <summary>Die Fixpunkte der Strecke aus dem Navigationslog; was <seealso cref="MaxRoute"/> uebersteigt,
    /// wird auf Anfang und Ende gekuerzt.</summary>
    private static IReadOnlyList<string> Route(JsonElement navlog)
    {
        List<string> punkte = new();
        // The case-insensitive set keeps the first occurrence and drops later repeats, so a
        // procedure named on several fixes appears once.
        HashSet<string> gesehen = new(StringComparer.OrdinalIgnoreCase);
        void hinzu(string ident)
        {
            if (ident.Length > 0 && gesehen.Add(ident)) punkte.Add(ident);
        }

        // A navlog with a single fix may arrive as an object instead of an array; any other kind
        // yields an empty route.
        IEnumerable<JsonElement> eintraege = navlog.ValueKind switch
        {
            JsonValueKind.Object => new SingleItemList<JsonElement>(navlog),
            JsonValueKind.Array => navlog.EnumerateArray(),
            _ => Array.Empty<JsonElement>(),
        };

        foreach (JsonElement einer in eintraege)
        {
            // The procedure name, which the fix carries as its airway, is added before the fix's own
            // ident, so it appears ahead of the waypoints it covers.
            if (Text(einer, "is_sid_star") == Zeichenfolgen.IstVerfahren)
            {
                string? verfahren = Verfahrensname(Text(einer, "via_airway"));
                if (verfahren is not null) hinzu(verfahren);
            }

            string ident = Text(einer, "ident").ToUpperInvariant();
            // Only waypoint-type idents of exactly five uppercase ASCII letters count; shorter or
            // mixed idents are skipped.
            if (Text(einer, "type").ToLowerInvariant() == Zeichenfolgen.WegpunktType && ident.Length == 5
                && ident.All(char.IsAsciiLetterUpper))
                hinzu(ident);
        }

        // Longer lists keep the first six and last six, e.g. 20 points give points 1–6 and 15–20.
        // MaxRoute 12 equals 6 + 6.
        return punkte.Count <= MaxRoute ? punkte
            : punkte.Take(6).Concat(punkte.Skip(punkte.Count - 6)).ToList();
    }

    /// <summary>Trennt die Buchstaben eines Verfahrensnamens von seiner Nummer; <c>null</c>, wenn der Name nicht so gebaut ist.</summary>
    private static string? Verfahrensname(string ident)
    {
        string kennung = ident.Trim().ToUpperInvariant();
        // Leading uppercase letters. For example, "ABCDE1A" splits into "ABCDE" and "1A".
        string buchstaben = new(kennung.TakeWhile(char.IsAsciiLetterUpper).ToArray());
        string rest = kennung[buchstaben.Length..];
        // This needs at least three letters followed by one to three characters starting with a
        // digit. "ABC" alone or "ABC1234" returns null.
        return buchstaben.Length >= 3 && rest.Length > 0 && rest.Length <= 3 && char.IsAsciiDigit(rest[0])
            ? buchstaben + Zeichenfolgen.Zwischenraum + rest : null;
    }

    /// <summary>Wort fuer Wort — Simbrief schreibt Ortsnamen in vollem Grossbuchstaben.</summary>
    private static string Ortsname(string name)
    {
        // Only the part before the first slash is kept, e.g. "FRANKFURT/MAIN" becomes "Frankfurt".
        string anfang = name.Split('/')[0].Trim();
        return anfang.Length == 0 ? string.Empty : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(anfang.ToLowerInvariant());
    }

    /// <summary>
    /// A default element has ValueKind Undefined, so lookups chained through missing parents yield
    /// empty values instead of throwing.
    /// </summary>
    private static JsonElement Element(JsonElement objekt, string name) =>
        objekt.ValueKind == JsonValueKind.Object && objekt.TryGetProperty(name, out JsonElement wert)
            ? wert : default;

    private static string Text(JsonElement objekt, string name)
    {
        JsonElement wert = Element(objekt, name);
        // Numbers come back as their raw JSON text, e.g. 400 gives "400". Every other kind gives
        // an empty string.
        return wert.ValueKind switch
        {
            JsonValueKind.String => wert.GetString()?.Trim() ?? string.Empty,
            JsonValueKind.Number => wert.GetRawText(),
            _ => string.Empty,
        };
    }
}
