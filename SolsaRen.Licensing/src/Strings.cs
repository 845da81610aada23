namespace SolsaRen.Licensing;

/// <summary>Meldungen des Lizenz-Clients.</summary>
internal static class Strings
{
    /// <summary>
    /// The message of every failed V1 check, whatever the underlying error.
    /// </summary>
    public const string FehlerUnbekannt = "Unknown error from the licence server.";
    public const string BestenlisteNichtGemeldet = "The leaderboard entry could not be submitted.";
}
