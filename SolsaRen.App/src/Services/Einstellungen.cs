using System.IO;
using System.Text.Json;

namespace SolsaRen.App.Services;

/// <summary>
/// Vom Benutzer zuletzt gesetzte Optionen, die beim nächsten Start
/// wiederhergestellt werden: Audiomodus, Readback-Prüfung, Streamer-Ansicht,
/// Anruf-Alarm, UI-Skalierung und weitere.
/// </summary>
public sealed class Einstellungen
{
    /// <summary>Audiomodus: automatisch.</summary>
    public const string ModusAuto = "Auto";
    /// <summary>Audiomodus: festes Gerät.</summary>
    public const string ModusGeraet = "Geraet";

    /// <summary>Simulator-Modus: aus.</summary>
    public const string SimAus = "Aus";
    /// <summary>Simulator-Modus: per Klick.</summary>
    public const string SimKlick = "Klick";
    /// <summary>Simulator-Modus: automatisch.</summary>
    public const string SimAuto = "Auto";

    /// <summary>Kein Netz ausgewählt.</summary>
    public const string NetzKeins = "Aus";
    /// <summary>VATSIM-Netz.</summary>
    public const string NetzVatsim = "VATSIM";
    /// <summary>IVAO-Netz.</summary>
    public const string NetzIvao = "IVAO";


    /// <summary>Ist der Audiomodus auf ein festes Gerät gestellt?</summary>
    public bool IstGeraetemodus => string.Equals(AudioModus, ModusGeraet, StringComparison.Ordinal);

    public string AudioModus       { get; set; } = ModusAuto;
    public string AudioGeraetId    { get; set; } = string.Empty;
    public string Leistung         { get; set; } = "Auto";
    public string LetzteRechenart  { get; set; } = string.Empty;
    /// <summary>Schriftgröße der Beschriftungen als Faktor (1,0 = normal). Überlebt die Selbstaktualisierung.</summary>
    public double UiSkala          { get; set; } = 1.0;
    /// <summary>Schriftgröße des Funkgesprächsverlaufs für sich.</summary>
    public double ReadbackSkala { get; set; } = 1.0;
    /// <summary>Zuletzt verwendetes Rufzeichen.</summary>
    public string Rufzeichen { get; set; } = string.Empty;
    /// <summary>Zuletzt verwendetes gesprochenes Rufzeichen.</summary>
    public string RufzeichenGesprochen { get; set; } = string.Empty;

    /// <summary>Zuletzt eingegebene Abflugangabe.</summary>
    public string Von  { get; set; } = string.Empty;
    /// <summary>Zuletzt eingegebene Zielangabe.</summary>
    public string Nach { get; set; } = string.Empty;
    /// <summary>Zuletzt verwendete Serveradresse.</summary>
    public string Server { get; set; } = string.Empty;
    /// <summary>SimBrief-Nutzername; leer, wenn keiner gesetzt ist.</summary>
    public string SimbriefName { get; set; } = string.Empty;
    /// <summary>Simulator-Modus – <see cref="SimAus"/>, <see cref="SimKlick"/> oder <see cref="SimAuto"/>.</summary>
    public string SimModus { get; set; } = SimKlick;
    /// <summary>Pfad zu SimConnect; leer, wenn keiner gesetzt ist.</summary>
    public string SimConnectPfad { get; set; } = string.Empty;

    /// <summary>Nummer des Mikrofons für den Sprechfunk.</summary>
    public int     MikrofonNummer { get; set; } = -1;
    /// <summary>Datenquelle des Netzes – <see cref="NetzKeins"/>, <see cref="NetzVatsim"/> oder <see cref="NetzIvao"/>.</summary>
    public string NetzQuelle { get; set; } = string.Empty;


    private static readonly string StandardPfad = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SolsaRen",
        "einstellungen.json");

    private static readonly JsonSerializerOptions Format = new() { WriteIndented = true };


    public bool HinweisGesehen { get; set; }
    public bool ReadbackPruefen { get; set; }
    public bool StreamOverlay { get; set; }
    public bool AnrufAlarm    { get; set; }

    /// <summary>Liest die Einstellungen aus derselben Datei wie <see cref="Speichern"/>; fehlt sie oder ist sie kaputt, gelten die Vorgaben.</summary>
    public static Einstellungen Laden(string? pfad = null)
    {
        try
        {
            var datei = pfad ?? StandardPfad;
            return File.Exists(datei) ? JsonSerializer.Deserialize<Einstellungen>(File.ReadAllText(datei), Format) ?? new() : new();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return new();
        }
    }

    /// <summary>Schreibt die Einstellungen; Fehler beim Schreiben werden still übergangen.</summary>
    public void Speichern(string? pfad = null)
    {
        var datei = pfad ?? StandardPfad;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(datei)!);
            File.WriteAllText(datei, JsonSerializer.Serialize(this, Format));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
