using System.Text.RegularExpressions;

namespace SolsaRen.Core;

/// <summary>
/// Der Netz-Stand aus Sicht des eigenen Flugs: welche Lotsen relevant sind, welche
/// online stehende Frequenz mit der gehörten gemeint ist, und die nennenswerten
/// Wegpunkte der eigenen Route.
/// </summary>
public static partial class NetzAuswertung
{
    /// <summary>
    /// Höchstzahl der gemeldeten relevanten Lotsen.
    /// </summary>
    public const int MaxLotsen = 8;

    /// <summary>Weitere relevante Stellen je zweistelligem ICAO-Präfix der Route.</summary>
    private static readonly Dictionary<string, string[]> Synonyme = new(StringComparer.Ordinal)
    {
        [FirPraefixe.Deutschland] = [FirPraefixe.Langen, FirPraefixe.Bremen,
                                  FirPraefixe.Muenchen, FirPraefixe.Karlsruhe,
                                  FirPraefixe.Berlin, FirPraefixe.Frankfurt,
                                  FirPraefixe.Duesseldorf, FirPraefixe.Maastricht],
        [FirPraefixe.Niederlande] = [FirPraefixe.Amsterdam, FirPraefixe.Maastricht],
    };

    [GeneratedRegex(@"EET/(?<firs>(?:[A-Z]{4}\d{4}\s*)+)")]
    private static partial Regex EetRegex();

    /// <summary>
    /// Bis zu acht relevante Lotsen, nach Rang geordnet: Abflugplatz (am Boden 0, sonst 3),
    /// Zielplatz (am Boden 3, sonst 1), Tower/Ground in einer EET-FIR oder unter einem
    /// Präfix der Route (2), sonst alles innerhalb von 150 nm um den Piloten (4).
    /// </summary>
    public static IReadOnlyList<NetzLotse> Relevante(NetzStand stand, string von, string nach, NetzPilot? pilot)
    {
        von = von.Trim().ToUpperInvariant();
        nach = nach.Trim().ToUpperInvariant();

        // The FIR codes are taken from the EET/ remark of the flight plan: "EDGG0045 EDWW0110"
        // gives EDGG and EDWW. Without a pilot or a match the set stays empty.
        HashSet<string> eigeneFirs = pilot is null ? [] : EetRegex().Match(pilot.Bemerkungen) is { Success: true } m
            ? [.. m.Groups["firs"].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(f => f[..4])]
            : [];

        // Route prefixes are the first two letters of each airport code; codes shorter than two
        // characters are skipped so that [..2] cannot throw.
        HashSet<string> routenPrefixe = [.. new[] { von, nach }.Where(i => i.Length >= 2).Select(i => i[..2])];
        HashSet<string> routenFirs =
            [.. routenPrefixe.SelectMany(p => Synonyme.GetValueOrDefault(p, []))];

        int? Rang(NetzLotse l)
        {
            // The station name is the callsign part before the first underscore, so "EDDF_TWR" is
            // compared as "EDDF".
            string name = l.Callsign.Split('_')[0].ToUpperInvariant();
            bool turmOderBoden = l.Typ is NetzLotsenTyp.Tower or NetzLotsenTyp.Ground;
            // Without pilot data the flight counts as on the ground.
            bool amBoden = pilot?.AmBoden ?? true;
            // Departure is checked before destination, so when von equals nach the departure rank
            // wins.
            if (name == von) return amBoden ? 0 : 3;
            if (name == nach) return amBoden ? 3 : 1;
            if (turmOderBoden && (eigeneFirs.Contains(name)
                       || routenFirs.Contains(name)
                       || (name.Length == 4 && routenPrefixe.Contains(name[..2]))))
                return 2;
            // A latitude of exactly 0 is treated as no position, so the 150 nm ring is skipped.
            if (pilot is not null && l.Breite is { } b && l.Laenge is { } g
                && pilot.Breite != 0 && Entfernung(pilot.Breite, pilot.Laenge, b, g) < 150)
                return 4;
            return null;
        }

        // The callsign is a second sort key so that equal ranks come out in a stable order before
        // the cut to MaxLotsen.
        return [.. stand.Lotsen
            .Select(l => (Lotse: l, Rang: Rang(l)))
            .Where(x => x.Rang is not null)
            .OrderBy(x => x.Rang).ThenBy(x => x.Lotse.Callsign, StringComparer.Ordinal)
            .Select(x => x.Lotse)
            .Take(MaxLotsen)];
    }

    /// <summary>
    /// Normalform einer Frequenz: Ganzzahlteil plus genau drei Nachkommastellen, mit '0' aufgefüllt.
    /// </summary>
    private static string Normalform(string frequenz)
    {
        string[] teile = frequenz.Trim().Split('.');
        // Examples: "121.8" gives "121800", "121.8625" gives "121862", and "121" gives "121000".
        // Extra decimals are cut off, not rounded.
        return teile[0] + (teile.Length > 1 ? teile[1] : string.Empty).PadRight(3, '0')[..3];
    }

    /// <summary>Gleich lang, gleiche erste zwei Zeichen, und genau eine Stelle anders
    /// oder zwei benachbarte Stellen vertauscht?</summary>
    private static bool EineZifferAnders(string gehoert, string online)
    {
        // The length check runs first, so the [..2] slice on online is only reached when both
        // strings have the same length.
        if (gehoert.Length != online.Length || gehoert[..2] != online[..2]) return false;
        List<int> anders = [.. Enumerable.Range(0, gehoert.Length).Where(i => gehoert[i] != online[i])];
        // "121800" against "121900" differs in one place. "121850" against "121580" is two
        // neighbouring digits swapped. Both count as a match.
        return anders.Count == 1 || (anders.Count == 2 && anders[1] == anders[0] + 1 && gehoert[anders[0]] == online[anders[1]] && gehoert[anders[1]] == online[anders[0]]);
    }

    /// <summary>
    /// Gleicht die gehörte Frequenz mit den online stehenden ab: passt eine genau, bleibt das
    /// Gehörte; sonst gilt die eine, die nur in einer Ziffer oder einem Zahlendreher abweicht.
    /// </summary>
    public static string Abgleichen(string gehoert, IEnumerable<NetzLotse> online)
    {
        var frequenzen = online.Select(l => l.Frequenz).Distinct().ToList();
        string normal = Normalform(gehoert);
        // Normal forms shorter than four characters are returned unchanged. An exact match with
        // any online frequency also keeps the heard value.
        if (normal.Length < 4 || frequenzen.Any(r => Normalform(r) == normal)) return gehoert;

        var treffer = frequenzen.Where(r => EineZifferAnders(normal, Normalform(r))).ToList();
        // When zero or several candidates fit, the heard value stays, so an ambiguous correction
        // is never made.
        return treffer.Count == 1 ? treffer[0] : gehoert;
    }

    /// <summary>Großkreis-Entfernung (Haversine) in Seemeilen.</summary>
    public static double Entfernung(double breite1, double laenge1, double breite2, double laenge2)
    {
        double b1 = breite1 * Math.PI / 180;
        double b2 = breite2 * Math.PI / 180;
        double db = (breite2 - breite1) * Math.PI / 180;
        double dl = (laenge2 - laenge1) * Math.PI / 180;
        double h = Math.Sin(db / 2) * Math.Sin(db / 2)
                   + Math.Cos(b1) * Math.Cos(b2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
        // The Min clamp keeps rounding error from pushing the Asin argument above 1.
        return 6880.13 * Math.Asin(Math.Min(1, Math.Sqrt(h)));   // Erddurchmesser in nm
    }

    [GeneratedRegex(@"^[A-Z]{2,5}$")]
    private static partial Regex WegpunktRegex();

    [GeneratedRegex(@"^(?<name>[A-Z]{3,5})\d[A-Z]?$")]
    private static partial Regex SidStarRegex();

    /// <summary>Die nennenswerten Wegpunkte der eigenen Route (SIDs/STARs auf die Kurzform, DCT draußen).</summary>
    public static IReadOnlyList<string> Wegpunkte(string route)
    {
        var ergebnis = new List<string>();
        foreach (string teil in route.ToUpperInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Anything after a slash, such as a speed or level group, is dropped:
            // "LUMAV/N0450F350" gives "LUMAV".
            string basis = teil.Split('/')[0];
            if (basis is "DCT" or "START" or "NEXT" or "CLB" or "DSC") continue;
            // A procedure name such as "ABCDE1A" is shortened to "ABCDE". The procedure check runs
            // before the plain waypoint pattern.
            if (SidStarRegex().Match(basis) is { Success: true } m)
                basis = m.Groups["name"].Value;
            else if (!WegpunktRegex().IsMatch(basis))
                continue;
            // Only the first occurrence of a waypoint is kept, so the list keeps route order.
            if (!ergebnis.Contains(basis)) ergebnis.Add(basis);
        }
        // Longer lists are cut to the first six and the last six waypoints, which keeps departure
        // and arrival ends.
        if (ergebnis.Count > 12)
        {
            var kurz = new List<string>();
            kurz.AddRange(ergebnis.Take(6));
            kurz.AddRange(ergebnis.TakeLast(6));
            return kurz;
        }
        return ergebnis;
    }
}
