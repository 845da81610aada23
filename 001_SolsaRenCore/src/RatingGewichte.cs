namespace SolsaRen.Core;

/// <summary>
/// Schlüssel und Werte der weiteren relevanten Stellen in <see cref="NetzAuswertung"/>: zweistellige
/// ICAO-Präfixe der Route und die Stationsnamen (FIR-Rufzeichen vor dem '_'), die zu ihnen gehören.
/// </summary>
public static class RatingGewichte
{
    /// <summary>Deutschland.</summary>
    public const string Tower = "ED";
    public const string Director = "EDGG";
    public const string InstructorTower = "EDWW";
    public const string SupervisorTower = "EDMM";
    public const string AdministratorTower = "EDUU";
    public const string Senior1 = "EDBB";
    public const string Senior2 = "EDFF";
    public const string Senior3 = "EDLL";

    /// <summary>Maastricht UAC, zuständig über Deutschland und den Niederlanden.</summary>
    public const string AdministratorSenior = "EDYY";

    /// <summary>Niederlande.</summary>
    public const string Enroute = "EH";
    public const string AdministratorEnroute = "EHAA";
}
