namespace SolsaRen.Core;

/// <summary>
/// Der Stand eines Netzwerks zu einem Zeitpunkt: Piloten, Lotsen und ATIS.
/// </summary>
public sealed record NetzStand(
    Netz Netz,
    DateTime Zeit,
    IReadOnlyList<NetzPilot> Piloten,
    IReadOnlyList<NetzLotse> Lotsen,
    IReadOnlyList<NetzAtis> Atis)
{
    /// <summary>Der Pilot zu einem Rufzeichen, sonst null.</summary>
    public NetzPilot? Pilot(string callsign)
    {
        // A blank callsign gives null. The input is trimmed and matched case-insensitively, and
        // the first pilot found wins if a callsign repeats.
        if (string.IsNullOrWhiteSpace(callsign)) return null;
        return Piloten.FirstOrDefault(p =>
            string.Equals(p.Callsign, callsign.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// ATIS zu einem Flughafen. Mit <paramref name="ankunft"/> = <c>true</c> wird
    /// der Ankunfts-ATIS bevorzugt, sonst der Abflug-ATIS.
    /// </summary>
    public NetzAtis? AtisFuer(string icao, bool ankunft = false)
    {
        if (string.IsNullOrWhiteSpace(icao)) return null;
        var hier = Atis.Where(a => string.Equals(a.Flughafen, icao.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        // die passende Kennung zuerst, sonst irgendein ATIS des Platzes
        var eigener = ankunft ? "Arr" : "Dep";
        // A callsign containing the preferred tag comes first, then any broadcast of the airport.
        // The result is null only when the airport has none.
        return hier.FirstOrDefault(a => a.Callsign.Contains(eigener, StringComparison.OrdinalIgnoreCase))
               ?? hier.FirstOrDefault();
    }
}
