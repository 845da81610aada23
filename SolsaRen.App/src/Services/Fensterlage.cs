using System.Globalization;
using System.IO;
using System.Windows;
using SolsaRen.App.ViewModels;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Merkt sich Position und Größe des Hauptfensters zwischen den
/// Programmläufen – wie es der Lotse verlässt, so öffnet es wieder.</summary>
public static class Fensterlage
{
    /// <summary>
    /// This is the folder Datenumzug moves into, and once it exists Datenumzug moves nothing.
    /// </summary>
    private static readonly string Datei = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SolsaRen",
        "fenster.txt");

    /// <summary>Stellt die gemerkte Lage wieder her. Fehlt sie oder ist sie
    /// unlesbar, wird das Fenster mittig geöffnet.</summary>
    /// <returns>Größe der großen Ansicht – sie geht beim Start in kompakt verloren.</returns>
    public static Size Laden(Window fenster, MainViewModel modell)
    {
        try
        {
            if (!File.Exists(Datei))
            {
                fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return new Size(fenster.Width, fenster.Height);
            }
            // The fields are, for example, "100;50;800;600;1;0;320;140;de": position, large size,
            // compact, on top, actual size and language.
            var teile = File.ReadAllText(Datei).Split(';');

            double Zahl(int i) => double.Parse(teile[i], CultureInfo.InvariantCulture);
            fenster.Left   = Zahl(0);
            fenster.Top    = Zahl(1);
            fenster.Width  = Zahl(2);
            fenster.Height = Zahl(3);
            modell.IsCompact = teile[4] == "1";
            modell.KeepOnTop = teile[5] == "1";
            // A record without a ninth field keeps the current language.
            if (teile.Length > 8)                  // letzte bekannte Sprache
                Texts.Current.IsGerman = teile[8] == "de";

            var grosse = new Size(fenster.Width, fenster.Height);
            // Fields 6 and 7 hold the compact size, but the large size read above is still
            // returned for expanding later.
            if (modell.IsCompact)
            {
                fenster.Width  = Zahl(6);          // die gemerkte Breite …
                fenster.Height = Zahl(7);          // … und Höhe der kompakten Ansicht
            }
            return grosse;
        }
        catch (Exception e) when (e is IOException or FormatException
                                       or UnauthorizedAccessException
                                       or IndexOutOfRangeException)
        {
            // Too few fields or an unparsable number end here, and values already applied before
            // the failure stay set.
            fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return new Size(fenster.Width, fenster.Height);
        }
    }

    /// <summary>Speichert die aktuelle Lage.</summary>
    /// <param name="grosseGroesse">Größe der großen Ansicht – bei kompakt ist das
    /// Fenster selbst geschrumpft, gemerkt wird aber die, zu der es wieder
    /// aufgeht.</param>
    public static void Speichern(Window fenster, MainViewModel modell, Size grosseGroesse)
    {
        try
        {
            // When the window is maximized or minimized, RestoreBounds gives the normal placement
            // to store.
            var normal = fenster.WindowState == WindowState.Normal
                ? new Rect(fenster.Left, fenster.Top, fenster.Width, fenster.Height)
                : fenster.RestoreBounds;

            // In compact mode the window itself is shrunk, so the large size must come from the
            // caller.
            var grosse = modell.IsCompact ? grosseGroesse : normal.Size;
            double[] werte =
            [
                normal.Left, normal.Top, grosse.Width, grosse.Height,
                modell.IsCompact  ? 1 : 0,
                modell.KeepOnTop  ? 1 : 0,
                normal.Width, normal.Height,
            ];
            // Letzte bekannte Sprache für den ersten Start danach
            var satz = string.Join(';', werte.Select(w => w.ToString(CultureInfo.InvariantCulture)))
                     + ";" + (Texts.Current.IsGerman ? "de" : "en");
            Directory.CreateDirectory(Path.GetDirectoryName(Datei)!);
            File.WriteAllText(Datei, satz);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
