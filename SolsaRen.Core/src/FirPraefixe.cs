namespace SolsaRen.Core;

/// <summary>
/// Schlüssel und Werte der weiteren relevanten Stellen in <see cref="NetzAuswertung"/>: zweistellige
/// ICAO-Präfixe der Route und die Stationsnamen (FIR-Rufzeichen vor dem '_'), die zu ihnen gehören.
/// </summary>
public static class FirPraefixe
{
    /// <summary>Deutschland.</summary>
    public const string Deutschland = "ED";
    public const string Langen = "EDGG";
    public const string Bremen = "EDWW";
    public const string Muenchen = "EDMM";
    public const string Karlsruhe = "EDUU";
    public const string Berlin = "EDBB";
    public const string Frankfurt = "EDFF";
    public const string Duesseldorf = "EDLL";

    /// <summary>Maastricht UAC, zuständig über Deutschland und den Niederlanden.</summary>
    public const string Maastricht = "EDYY";

    /// <summary>Niederlande.</summary>
    public const string Niederlande = "EH";
    public const string Amsterdam = "EHAA";
}
