namespace SolsaRen.App.Services;

/// <summary>
/// Eine Szene aus Lotsenspruch, Readback und Prüfergebnis samt Tonaufnahme
/// und deren Dauer.
/// </summary>
public sealed record ClipSzene(string Lotse, string Readback, string Pruefung,
                               bool PruefungOk, string AudioPfad, TimeSpan AudioDauer);
