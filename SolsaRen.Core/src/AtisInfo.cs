namespace SolsaRen.Core;

/// <summary>
/// The ATIS an aircraft has on board (what the pilot currently believes).
/// </summary>
/// <param name="Kennung">
/// ICAO phonetic letter, upper-cased.
/// </param>
/// <param name="Qnh">
/// Reported pressure with its unit: "1013" hPa or "29.92" inches of mercury.
/// </param>
/// <param name="Pisten">
/// Up to three runway designators in use, e.g. "20L", in the order they were reported.
/// </param>
/// <param name="Station">
/// ATIS station name (e.g. "Bremen"); empty if not reported.
/// </param>
public sealed record AtisInfo(
    char Kennung,
    string Qnh,
    string Pisten,
    string Station
) {
    /// <summary>
    /// True when the pressure is reported in inches of mercury.
    /// </summary>
    public bool QnhInZoll => Qnh.Contains('.');
}
