using System.IO;

namespace SolsaRen.App.Services;

/// <summary>Einmalig beim Start: übernimmt die Benutzerdaten aus einem
/// früheren Programmordner unter <c>%LocalAppData%</c> in den heutigen.</summary>
public static class Datenumzug
{
    /// <summary>Frühere Namen des Programmordners, in der Reihenfolge,
    /// in der sie geprüft werden.</summary>
    private static readonly string[] FruehereNamen = ["EasyATC", "ClearSkies", "AtcAssist"];

    /// <param name="wurzel">Übergeordneter Ordner (Standard:
    /// <c>%LocalAppData%</c>) – für Tests überschreibbar.</param>
    /// <param name="heutigerName">Aktueller Name des Programmordners.</param>
    public static void Ausfuehren(string? wurzel = null, string heutigerName = "SolsaRen")
    {
        wurzel ??= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var ziel = Path.Combine(wurzel, heutigerName);
        // An existing current folder wins, and the older folders are then left untouched.
        if (Directory.Exists(ziel)) return;                    // bereits migriert/neu
        // Only the first former folder found, in list order, is moved, and Directory.Move requires
        // that the target does not exist yet.
        foreach (var frueher in FruehereNamen)
        {
            var quelle = Path.Combine(wurzel, frueher);
            if (!Directory.Exists(quelle)) continue;
            try { Directory.Move(quelle, ziel); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            { /* nicht kritisch – Programm legt den Ordner frisch an */ }
            // This stops even after a failed move, so later names are never tried.
            return;
        }
    }
}
