/*
 * Turns the recorded radio lines into a plain-text log. Erstelle sorts the lines by time and
 * writes a title, then the callsign and route, then the date of the first line. Each line follows
 * as a time, a marker for calls to us and the text, with an indented readback below it when one
 * exists.
 */
using System.Globalization;
using System.Text;
using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Eine Zeile des Verlaufs für das Protokoll.</summary>
public sealed record ProtokollZeile(DateTime Zeit, string Text, string Readback, bool AnUns);

/// <summary>Der Verlauf eines Flugs als Textprotokoll.</summary>
public static class FlugProtokoll
{
    /// <summary>
    /// An empty callsign falls back to "log" in the file name; other callsigns go through
    /// FlugKarte.Sicher.
    /// </summary>
    public static string Dateiname(string callsign, DateTime zeit) =>
        $"SolsaRen-{(callsign.Length > 0 ? FlugKarte.Sicher(callsign) : "log")}-{zeit:yyyyMMdd-HHmm}.txt";

    /// <summary>Kopf mit Flug und Datum, dann die Sprüche in zeitlicher Folge, an uns gerichtete mit ihrem Readback.</summary>
    public static string Erstelle(IEnumerable<ProtokollZeile> zeilen, string callsign, string von, string nach, Language sprache)
    {
        // Sorting by time means the caller may pass the lines in any order; lines with equal times
        // keep their input order.
        var liste = zeilen.OrderBy(z => z.Zeit).ToList();
        var text = new StringBuilder();
        text.AppendLine(Texts.Pick(sprache, "SolsaRen radio log", "SolsaRen Funkprotokoll"));
        // Trim removes the leading spaces left by an empty callsign, though the arrow stays even
        // when both places are empty.
        text.AppendLine($"{callsign}  {von} → {nach}".Trim());
        // The date comes only from the earliest line, and an empty log has no date line.
        if (liste.Count > 0)
            text.AppendLine(liste[0].Zeit.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        text.AppendLine();
        foreach (var zeile in liste)
        {
            text.Append(zeile.Zeit.ToString("HH:mm:ss", CultureInfo.InvariantCulture))
                .Append(zeile.AnUns ? "  ▶ " : "    ")
                .AppendLine(zeile.Text);
            // Readbacks are printed only for calls to us and only when not blank, indented by 12
            // spaces to sit under the text column.
            if (zeile.AnUns && !string.IsNullOrWhiteSpace(zeile.Readback))
                text.Append("            ").Append(Texts.Pick(sprache, "Readback: ", "Rückmeldung: ")).AppendLine(zeile.Readback);
        }
        return text.ToString();
    }
}
