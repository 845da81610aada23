/*
 * Draws the shareable flight card and supplies the shared drawing helpers that the video uses.
 * Zeichne renders Karte into a frozen 96-dpi bitmap through Bild, and SpeichereAls encodes any
 * such bitmap as PNG. Karte and the scene images of the clip both lay out text with Zeile, which
 * passes a running y position from line to line. Sicher makes callsigns usable in file names for
 * the card, the clip and the log.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Eine Bildkarte des Flugs zum Teilen: Rufzeichen, Strecke, Flugzeug und die Zahlen der Flugbilanz.</summary>
public static class FlugKarte
{
    /// <summary>
    /// Card size in pixels when drawn on its own; as a video title it is drawn at the clip's size
    /// instead.
    /// </summary>
    public const int Breite = 1200;
    public const int Hoehe = 630;

    /// <summary>
    /// For example, callsign "D ABC" gives "SolsaRen-D_ABC-" followed by the date and time to the
    /// minute and ".png".
    /// </summary>
    public static string Dateiname(FlugKartenDaten daten) =>
        $"SolsaRen-{Sicher(daten.Rufzeichen)}-{daten.Zeit:yyyyMMdd-HHmm}.png";

    /// <summary>Die Karte als Bild (auf dem UI-Thread zu zeichnen).</summary>
    public static BitmapSource Zeichne(FlugKartenDaten daten) =>
        Bild(Breite, Hoehe, zeichnung => Karte(zeichnung, daten, Breite, Hoehe));

    /// <summary>
    /// Creates the target folder first, so a fresh data directory does not make File.Create fail.
    /// </summary>
    public static void SpeichereAls(BitmapSource bild, string pfad)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(pfad)!);
        var png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(bild));
        using var datei = File.Create(pfad);
        png.Save(datei);
    }

    /// <summary>Zeichnet die Karte in die Fläche; der Clip nutzt sie als Titelbild.</summary>
    internal static void Karte(DrawingContext zeichnung, FlugKartenDaten daten, double breite, double hoehe)
    {
        var sprache = Texts.Current.Language;
        var b = daten.Bilanz;
        // English radio time only: under 1 minute gives "less than a minute", 45 minutes gives "45
        // minutes", and 125 minutes gives "2 hours and 05 minutes"; German uses the balance's own
        // FunkzeitText.
        var funkzeit = b.Funkzeit.TotalMinutes < 1 ? "less than a minute"
            : b.Funkzeit.TotalHours < 1 ? $"{(int)b.Funkzeit.TotalMinutes} minutes" : $"{(int)b.Funkzeit.TotalHours} hours and {b.Funkzeit.Minutes:00} minutes";
        zeichnung.DrawRectangle(new SolidColorBrush(Color.FromRgb(0x12, 0x1A, 0x2B)), null, new Rect(0, 0, breite, hoehe));
        // The layout scales with the given height, so the same code fills both the 1200×630 card
        // and the 1280×720 video title.
        var y = hoehe * 0.1;
        Zeile(zeichnung, daten.Rufzeichen, breite, ref y, hoehe * 0.12, Brushes.White);
        Zeile(zeichnung, $"{daten.Von} → {daten.Nach}   {daten.Flugzeug}", breite, ref y, hoehe * 0.06, Brushes.LightSkyBlue);
        Zeile(zeichnung, daten.Zeit.ToString("d MMM yyyy, HH:mm", CultureInfo.InvariantCulture), breite, ref y, hoehe * 0.045, Brushes.Gray);
        y += hoehe * 0.05;
        foreach (var text in new[]
        {
            Texts.Pick(sprache, $"{b.SpruecheAnUns} calls for us, {b.Anweisungen} instructions", $"{b.SpruecheAnUns} Sprüche an uns, {b.Anweisungen} Anweisungen"),
            Texts.Pick(sprache, $"{b.Frequenzen} frequencies, radio time {funkzeit}", $"{b.Frequenzen} Frequenzen, Funkzeit {b.FunkzeitText}"),
            b.ReadbackProzent is { } prozent
                ? Texts.Pick(sprache, $"Readbacks: {prozent} % in {b.GepruefteReadbacks} checked", $"Readbacks: {prozent} % bei {b.GepruefteReadbacks} geprüften")
                : Texts.Pick(sprache, "Readbacks: not checked", "Readbacks: nicht geprüft"),
            Texts.Pick(sprache, $"Set in the sim: {b.ImSimGestellt}", $"Im Simulator gestellt: {b.ImSimGestellt}"),
        })
            Zeile(zeichnung, text, breite, ref y, hoehe * 0.05, Brushes.White);
    }

    /// <summary>Ein Bild der Größe, gezeichnet mit 96 dpi.</summary>
    internal static BitmapSource Bild(int breite, int hoehe, Action<DrawingContext> zeichne)
    {
        // The drawing action records into a DrawingVisual, which is then rasterised; at 96 dpi one
        // drawing unit equals one pixel.
        var flaeche = new DrawingVisual();
        using (var zeichnung = flaeche.RenderOpen())
            zeichne(zeichnung);
        var bild = new RenderTargetBitmap(breite, hoehe, 96, 96, PixelFormats.Pbgra32);
        bild.Render(flaeche);
        // Freezing makes the bitmap read-only and usable from threads other than the one that
        // rendered it.
        bild.Freeze();
        return bild;
    }

    /// <summary>Eine Textzeile mit Rand, umbrochen auf die Breite der Fläche; y rückt unter sie.</summary>
    internal static void Zeile(DrawingContext zeichnung, string text, double breite, ref double y, double groesse, Brush farbe)
    {
        // A 7 % margin on each side; MaxTextWidth wraps the text within the rest and is kept at
        // least 1 so very narrow widths still give a valid width.
        var x = breite * 0.07;
        var satz = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI"), groesse, farbe, 1.0) { MaxTextWidth = Math.Max(1, breite - 2 * x) };
        zeichnung.DrawText(satz, new Point(x, y));
        // Moves y below the full wrapped height plus a gap of 30 % of the font size; for a
        // 60-pixel font, that is text height + 18.
        y += satz.Height + groesse * 0.3;
    }

    /// <summary>
    /// Replaces every character not allowed in file names, and every space, with '_'; "D ABC/1"
    /// becomes "D_ABC_1".
    /// </summary>
    internal static string Sicher(string name) =>
        string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c));
}
