using SolsaRen.Licensing;

namespace SolsaRen.App.Services;

/// <summary>
/// Prüft anhand des gespeicherten Lizenztokens, ob der Live-Betrieb
/// bzw. die Akademie freigeschaltet ist.
/// </summary>
internal static class Lizenzwache
{
    /// <summary>
    /// Both checks read the same stored token and differ only in the product they ask about.
    /// </summary>
    public static bool DarfLive() => Lizenzpruefung.Erlaubt(LicenseGate.TokenPfad, Produkt.STANDARD);
    public static bool DarfAcademy() => Lizenzpruefung.Erlaubt(LicenseGate.TokenPfad, Produkt.ACADEMY);
}
