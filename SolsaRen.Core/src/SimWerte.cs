using System.Globalization;

namespace SolsaRen.Core;

/// <summary>Die Sollwerte, die ein Funkspruch fuer den Simulator vorgibt.</summary>
/// <param name="Squawk">Abfragecode als Vier-Ziffern-Zeichenfolge, <c>null</c> unveraendert.</param>
/// <param name="ComStandby">Bereitschaftsfrequenz in Kilohertz, <c>null</c> unveraendert.</param>
/// <param name="QnhHektopascal">Luftdruck am Flugplatz in Hektopascal, <c>null</c> unveraendert.</param>
public sealed record SimWerte(string? Squawk, int? ComStandby, double? QnhHektopascal)
{
    /// <summary>Hektopascal je Zoll Quecksilbersaeule (inHg).</summary>
    private const double HektopascalJeInHg = 33.8638866667;

    public bool IstLeer => Squawk is null && ComStandby is null && QnhHektopascal is null;

    /// <summary>Die Sollwerte in der Reihenfolge Squawk, Frequenz und QNH nebeneinander, wie sie angezeigt werden.</summary>
    public string Anzeige => string.Join(Zeichenfolgen.Zweierabstand, Teile());

    private IEnumerable<string> Teile()
    {
        if (Squawk is not null) yield return Zeichenfolgen.SquawkAnzeige + Squawk;
        if (ComStandby is { } khz) yield return Zeichenfolgen.ComStandbyAnzeige + FrequenzText(khz);
        // The QNH is shown rounded to whole hectopascals.
        if (QnhHektopascal is { } hektopascal)
            yield return Zeichenfolgen.QnhAnzeige + Math.Round(hektopascal).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Was der Funkspruch vorgibt: je die letzte brauchbare Anweisung zu Squawk, Frequenz und QNH;
    /// <c>null</c>, wenn er keine davon enthaelt.</summary>
    public static SimWerte? Aus(ParsedTransmission funkspruch)
    {
        // Sorting by position makes "last" mean the latest instruction spoken, independent of list
        // order.
        List<AtcInstruction> anordnungen = funkspruch.UsableInstructions.OrderBy(a => a.Position).ToList();

        string? squawk = anordnungen.OfType<SquawkInstruction>().LastOrDefault()?.Code;
        // Filtering out nulls before LastOrDefault means an unreadable later frequency does not
        // discard an earlier valid one.
        int? com = anordnungen.OfType<FrequencyChangeInstruction>()
            .Select(a => Khz(a.Frequency)).LastOrDefault(a => a is not null);
        double? qnh = anordnungen.OfType<QnhInstruction>()
            .Select(a => Hektopascal(a.Value, a.IsInchesOfMercury)).LastOrDefault(a => a is not null);

        SimWerte werte = new(squawk, com, qnh);
        return werte.IstLeer ? null : werte;
    }

    /// <summary>Die Frequenz in Megahertz als Kilohertz; <c>null</c>, wenn sie nicht lesbar ist oder
    /// ausserhalb des Flugfunkbands liegt.</summary>
    public static int? Khz(string frequenz)
    {
        // AllowDecimalPoint alone rejects signs, thousands separators and exponents.
        if (string.IsNullOrWhiteSpace(frequenz) || !decimal.TryParse(frequenz.Trim(),
            NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal mhz))
            return null;

        // For example, 121.5 MHz gives 121500 kHz; rounding drops any digits finer than one
        // kilohertz.
        int khz = (int)Math.Round(mhz * 1000m);
        // Only 118.000 to 136.990 MHz is accepted.
        return khz is < 118000 or > 136990 ? null : khz;
    }

    /// <summary>Die Frequenz in Megahertz fuer die Anzeige.</summary>
    public static string FrequenzText(int khz) => (khz / 1000m).ToString(Zeichenfolgen.FrequenzFormat, CultureInfo.InvariantCulture);

    /// <summary>Liest einen QNH-Wert in Hektopascal oder inHg; <c>null</c>, wenn er nicht lesbar oder unplausibel ist.</summary>
    public static double? Hektopascal(string wert, bool inHg)
    {
        if (string.IsNullOrWhiteSpace(wert)
            || !double.TryParse(wert.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double druck))
            return null;

        // For example, 29.92 inHg times 33.8639 gives about 1013.2 hPa.
        double hektopascal = inHg ? druck * HektopascalJeInHg : druck;
        // The 900–1080 hPa window also rejects unit mix-ups: 29.92 read as hectopascals fails.
        return hektopascal is >= 900d and <= 1080d ? hektopascal : null;
    }

    /// <summary>Hektopascal in inHg umgerechnet.</summary>
    public static double InHg(double hektopascal) => hektopascal / HektopascalJeInHg;

    /// <summary>Der Code als BCD-Zahl, vier Bit je Ziffer.</summary>
    public static uint Bcd(string code) => code.Aggregate(0u, (summe, ziffer) => (summe << 4) | (uint)(ziffer - '0'));
}
