/*
 * Turns raw scenario variable values into a display form and a spoken form, and fills a table of
 * these values for one scenario run. Belegung draws each variable's raw value from a fixed list, a
 * squawk generator or a min/max range. It passes that value, with the variable's type, through
 * Aussprache.Von. It then adds station names, station frequencies and the own callsign under the
 * keys FS_, FREQ_ and CALLSIGN. IstBekannt checks a placeholder name against the same key scheme
 * without building a table.
 */
namespace SolsaRen.Core.Academy;

/// <summary>Gemessener Wert</summary>
public sealed record Wert(string Anzeige, string Gesprochen, bool IstWert);

/// <summary>Aussprachehelfer für Variablen</summary>
public static class Aussprache
{
    /// <summary>
    /// Indexed by digit value, so c - '0' maps each character '0'..'9' to its spoken word.
    /// </summary>
    private static readonly string[] Ziffern = ["null", "eins", "zwei", "drei", "vier", "fünf", "sechs", "sieben", "acht", "neun"];
    /// <summary>Übersetzt einen Rohwert in Anzeige und gesprochene Form</summary>
    public static Wert Von(string typ, string roh) => typ.ToLowerInvariant() switch
    {
        "rwy"    => new Wert(roh, Piste(roh), true),
        "ziffer" => new Wert(roh, ZiffernEinzeln(roh), true),
        "freq"   => new Wert(Frequenz(roh), FrequenzGesprochen(roh), true),
        "alt"    => new Wert(roh + " Fuß", Hoehe(roh), true),
        "callsign" => new Wert("Kolibri " + roh, "Kolibri " + ZiffernEinzeln(roh), true),
        "wind"   => new Wert(roh + "°", ZiffernEinzeln(roh.PadLeft(3, '0')), true),
        "speed"  => new Wert(roh + " Knoten", ZiffernEinzeln(roh) + " Knoten", true),
        "taxiway" => new Wert(roh, Buchstabiert(roh), true),
        "standplatz" => new Wert(roh, Buchstabiert(roh), true),
        "meldepunkt" => new Wert(roh, Buchstabiert(roh), true),
        "squawk" => new Wert(roh, ZiffernEinzeln(roh), true),
        "gate"   => new Wert(roh, Buchstabiert(roh, " "), true),
        "kennung" => new Wert(roh, Buchstabiert(roh, " "), true),
        "uhrzeit" => new Wert(Uhrzeit(roh), ZiffernEinzeln(roh), true),
        "windvektor" => new SlashValue(roh).ToSpoken(),
        _        => new Wert(roh, roh, typ.Equals("info", StringComparison.OrdinalIgnoreCase)),
    };
    /// <summary>Ziffern einzeln</summary>
    public static string ZiffernEinzeln(string zahl) => string.Join(' ', zahl.Where(char.IsAsciiDigit).Select(c => Ziffern[c - '0']));
    private static string Uhrzeit(string z)
    {
        var digits = new string(z.Where(char.IsAsciiDigit).ToArray());
        // Example: "1430" becomes "14 Hundert 30". Input without exactly four digits is returned
        // unchanged.
        return digits.Length == 4 ? $"{digits[..2]} Hundert {digits[2..]}" : z;
    }
    /// <summary>Bahn- bzw. Pistenangabe</summary>
    public static string Piste(string piste)
    {
        var digits = new string(piste.Where(char.IsAsciiDigit).ToArray());
        // Only the last character picks the side suffix. "27L" is spoken "zwei sieben Links", and
        // "09" is spoken "null neun".
        var lage = char.ToUpperInvariant(piste.LastOrDefault()) switch { 'L' => " Links", 'R' => " Rechts", 'C' => " Center", _ => string.Empty };
        return ZiffernEinzeln(digits) + lage;
    }
    /// <summary>Frequenz</summary>
    public static string Frequenz(string frequenz)
    {
        var teile = frequenz.Split('.');
        // Trailing zeros of the decimal part are dropped, so "121.500" becomes "121.5". "118.000",
        // or a value without a dot, becomes "118 MHz".
        return teile.Length == 2 && teile[1].TrimEnd('0').Length > 0 ? teile[0] + "." + teile[1].TrimEnd('0') : teile[0] + " MHz";
    }
    /// <summary>Frequenz (gesprochene Form)</summary>
    public static string FrequenzGesprochen(string frequenz)
    {
        // Reuses the display form. When no decimal part is left, the " MHz" text disappears
        // because ZiffernEinzeln keeps only digits. Example: "121.500" is spoken "eins zwei eins
        // Komma fünf".
        var teile = Frequenz(frequenz).Split('.');
        if (teile.Length < 2) return ZiffernEinzeln(teile[0]);
        return ZiffernEinzeln(teile[0]) + " Komma " + ZiffernEinzeln(teile[1]);
    }
    /// <summary>Flugfläche oder Höhe gesprochen</summary>
    public static string Hoehe(string fuss)
    {
        // int.Parse throws on non-numeric input. Only thousands and hundreds are spoken. Example:
        // 12500 gives tausend 12 and hundert 5, so "eins zwei Tausend fünf Hundert Fuß". 3000
        // gives "drei Tausend Fuß".
        var wert = int.Parse(fuss, System.Globalization.CultureInfo.InvariantCulture);
        var tausend = wert / 1000;
        var hundert = wert % 1000 / 100;
        var teile = new System.Text.StringBuilder();
        if (tausend > 0) teile.Append(tausend >= 10 ? ZiffernEinzeln(tausend.ToString(System.Globalization.CultureInfo.InvariantCulture)) : Ziffern[tausend]).Append(" Tausend");
        if (hundert > 0) teile.Append(teile.Length > 0 ? " " : string.Empty).Append(Ziffern[hundert]).Append(" Hundert");
        return teile + " Fuß";
    }
    /// <summary>Text bzw. Wert buchstabieren</summary>
    public static string Buchstabiert(string text, string trenner = ", ")
        => string.Join(trenner, text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Wort));
    /// <summary>
    /// A word of three or more letters and nothing else is kept whole. Any other word is spoken
    /// character by character: digits as German words, all other characters through
    /// NatoAlphabet.ToWord.
    /// </summary>
    private static string Wort(string wort) => wort.Count(char.IsLetter) > 2 && wort.All(char.IsLetter)
        ? wort
        : string.Join(' ', wort.Select(c => char.IsAsciiDigit(c) ? Ziffern[c - '0'] : NatoAlphabet.ToWord(c)));

    /// <summary>Wertepaar der Form "Richtung/Stärke"</summary>
    private sealed record SlashValue(string Text)
    {
        public Wert ToSpoken()
        {
            var teile = Text.Split('/');
            var richtung = teile[0];
            // A missing strength after the slash defaults to "0". Example: "240/15" is shown as
            // "240° / 15 Knoten".
            var staerke = teile.Length > 1 ? teile[1] : "0";
            return new Wert(richtung + "° / " + staerke + " Knoten", ZiffernEinzeln(richtung) + " Grad, " + ZiffernEinzeln(staerke) + " Knoten", false);
        }
    }
}

/// <summary>Variablenbelegung</summary>
public sealed class Belegung
{
    /// <summary>
    /// Keys compare ignoring case, so indexer lookups match placeholder names in any case.
    /// </summary>
    private readonly Dictionary<string, Wert> werte = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Belegt Variablen</summary>
    public Belegung(Szenario szenario, string callsign, Random zufall)
    {
        // Variables are filled first, so a later FS_, FREQ_ or CALLSIGN entry overwrites a
        // variable with the same name.
        foreach (var (name, definition) in szenario.Variables)
            werte[name] = Aussprache.Von(definition.Type, Wert(definition, zufall));
        foreach (var (station, funkstelle) in szenario.Stations)
        {
            werte["FS_" + station] = new Wert(funkstelle.Name, funkstelle.Name, false);
            werte["FREQ_" + station] = Aussprache.Von("freq", funkstelle.Frequency);
        }
        // A blank callsign argument falls back to the scenario's callsign. Otherwise the argument
        // is trimmed and upper-cased. If the resolver returns a blank spoken form, the display
        // text is used instead.
        var kennung = string.IsNullOrWhiteSpace(callsign) ? szenario.Callsign : callsign.Trim().ToUpperInvariant();
        var gesprochen = CallsignResolver.ToSpoken(kennung);
        werte["CALLSIGN"] = new Wert(kennung, string.IsNullOrWhiteSpace(gesprochen) ? kennung : gesprochen, false);
    }
    /// <summary>Belegung</summary>
    public Wert this[string name] => werte[name];
    /// <summary>Anzeigename des eigenen Rufzeichens</summary>
    public string Rufzeichen => werte["CALLSIGN"].Anzeige;
    /// <summary>Ob Platzhalter bekannt</summary>
    public static bool IstBekannt(string name, Szenario szenario) =>
        name.Equals("CALLSIGN", StringComparison.OrdinalIgnoreCase) ||
        szenario.Variables.ContainsKey(name) ||
        name.StartsWith("FS_", StringComparison.OrdinalIgnoreCase) && szenario.Stations.ContainsKey(name[3..]) ||
        name.StartsWith("FREQ_", StringComparison.OrdinalIgnoreCase) && szenario.Stations.ContainsKey(name[5..]);
    private static string Wert(VariablenDefinition definition, Random zufall)
    {
        // A fixed value list wins over the type. For a range, Next's upper bound is exclusive,
        // hence the +1. Min and Max default to 0 and 9 when not set.
        if (definition.Values is { Count: > 0 } fest) return fest[zufall.Next(fest.Count)];
        if (definition.Type.ToLowerInvariant() == "squawk") return Squawk(zufall);
        return zufall.Next(definition.Min ?? 0, (definition.Max ?? 9) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
    private static string Squawk(Random zufall)
    {
        string squawk;
        do
        {
            // Produces four octal digits, with the first digit from 1 to 7. The draw repeats while
            // the result is one of the excluded codes.
            squawk = string.Concat(Enumerable.Range(0, 4).Select(stelle => (stelle == 0 ? zufall.Next(1, 8) : zufall.Next(0, 8)).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
        while (squawk is "7500" or "7600" or "7700" or "0000" or "1200" or "2000");
        return squawk;
    }
}
