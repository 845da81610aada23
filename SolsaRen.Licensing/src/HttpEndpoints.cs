namespace SolsaRen.Licensing;

/// <summary>Die Pfade des Lizenzservers, relativ zu seiner Adresse. Alle POST, außer dem Laden der Bestenliste.</summary>
public static class HttpEndpoints
{
    public static class V1
    {
        public const string Check = "v1/check";
    }

    public static class V2
    {
        public const string Pruefen = "v2/check";
        public const string PruefenUndAktivieren = "v2/activate";
        public const string Einloesen = "v2/redeem";
        public const string Freigeben = "v2/release";

        /// <summary>POST meldet, GET lädt die Rangliste.</summary>
        public const string Bestenliste = "v2/leaderboard";
    }
}
