using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using SolsaRen.Core;
using SolsaRen.Licensing;

namespace SolsaRen.App.Services;

/// <summary>Aktualisiert die Anwendung selbst (Selbst-Aktualisierung).
/// Eine laufende EXE-Datei kann Windows nicht überschreiben – darum wird
/// die neue Datei als <c>SolsaRen.update.exe</c> danebengelegt und die alte
/// beiseite umbenannt. Einstellungen und Fensterlage liegen unter
/// %LocalAppData% und bleiben unberührt.</summary>
public static class Aktualisierer
{
    private static readonly HttpClient Http =
        new() { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>Die EXE, in der dieser Prozess läuft (<c>SolsaRen.App.exe</c> bzw. <c>SolsaRen.exe</c>).</summary>
    internal static string? Programm { get; set; } = Environment.ProcessPath;

    /// <summary>Im verschmolzenen Paket heißt das Programm <c>SolsaRen.exe</c>.</summary>
    private const string NameImPaket = "SolsaRen.exe";

    /// <summary>Läuft aus einer schreibbaren Ablage? (Nur dann ist Selbst-Aktualisieren möglich.)</summary>
    public static bool KannSelbstAktualisieren
    {
        get
        {
            var ordner = Programm is { } p
                         && !Path.GetFileName(p).Equals("SolsaRen.App.exe", StringComparison.OrdinalIgnoreCase)
                ? Path.GetDirectoryName(p) : null;
            return ordner is not null && Beschreibbar(ordner);
        }
    }

    /// <summary>Lädt die neue Fassung und legt sie neben dem laufenden Programm ab.
    /// Hängt am Server an <c>/download</c> an und prüft vor der Rückgabe, dass es ein
    /// SolsaRen-Programm mit einer <i>neueren</i> Fassung ist.</summary>
    /// <param name="erwarteteFassung">Aus der Prüfung – sie geht in den Namen
    /// der heruntergeladenen Datei ein.</param>
    public static async Task<string> LadeAsync(Uri server, string erwarteteFassung,
                                               IProgress<double>? fortschritt,
                                               CancellationToken token = default)
    {
        var programm = Programm;
        var ordner = programm is not null ? Path.GetDirectoryName(programm) : null;
        if (ordner is null)
            throw new AktualisierungsFehler(Texts.Current["UpdateOrdnerGeschuetzt"]);

        var quelle = new Uri(server, "/download");
        if (quelle.Scheme != Uri.UriSchemeHttps && !quelle.IsLoopback)
            throw new AktualisierungsFehler(Texts.Current["UpdateDateiFalsch"]);

        // Erst in den Benutzerordner laden, dann erst auspacken –
        // es liegt nie ein halbfertiges Programm da.
        var arbeit = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData), "SolsaRen", "update");
        Directory.CreateDirectory(arbeit);
        var zip = Path.Combine(arbeit, $"SolsaRen-{Sauber(erwarteteFassung)}.zip");
        await LadeDateiAsync(quelle, zip, fortschritt, token);

        var neueExe = Path.Combine(ordner,
            $"{Path.GetFileNameWithoutExtension(programm)}.update.exe");
        try
        {
            using (var archiv = ZipFile.OpenRead(zip))
            {
                var eintrag = archiv.Entries
                    .FirstOrDefault(e => e.Name.Equals(NameImPaket, StringComparison.OrdinalIgnoreCase));
                if (eintrag is null)
                    throw new AktualisierungsFehler(Texts.Current["UpdateDateiFalsch"]);
                eintrag.ExtractToFile(neueExe, overwrite: true);
            }

            // Sorgfalt schützt einen Benutzer vor sich selbst (falsche Datei,
            // falsches Release). Gegen einen Angreifer mit Zugriff auf den
            // Server genügt es nicht – der verteilt auch das Programm selbst.
            PruefeFassung(neueExe);
            return neueExe;
        }
        catch (InvalidDataException)
        {
            LoescheStill(neueExe);
            throw new AktualisierungsFehler(Texts.Current["UpdateDateiFalsch"]);
        }
        catch
        {
            LoescheStill(neueExe);
            throw;
        }
        finally
        {
            LoescheStill(zip);
        }
    }

    /// <summary>Tauscht das laufende Programm gegen die neue Datei aus und
    /// startet neu. <c>File.Move</c> überschreibt die laufende EXE nicht –
    /// sie wird nur umbenannt (unter Windows erlaubt). Ist die Sicherungsdatei
    /// noch von einer früheren Sitzung belegt, bekommt die alte einen
    /// eindeutigen Sicherungsnamen.</summary>
    public static void Installiere(string neueExe)
    {
        var programm = Programm
            ?? throw new AktualisierungsFehler(Texts.Current["UpdateOrdnerGeschuetzt"]);
        var alt = AltPfad(programm);
        if (File.Exists(alt) && !LoescheStill(alt))
            alt = Path.Combine(Path.GetDirectoryName(programm)!,
                $"{Path.GetFileNameWithoutExtension(programm)}.old-{DateTime.Now:HHmmss}.exe");

        File.Move(programm, alt);            // die laufende gibt den Platz frei
        try
        {
            File.Move(neueExe, programm);    // die neue an ihren Platz
        }
        catch
        {
            File.Move(alt, programm);        // Rollback – sonst ist das Programm weg
            throw;
        }

        Process.Start(new ProcessStartInfo(programm)
        {
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(programm)!,
        });
    }

    /// <summary>Räumt beim Start die Rest-Dateien früherer Aktualisierungen
    /// weg. Geschieht im Hintergrund; gesperrte Dateien werden einige Male
    /// erneut versucht.</summary>
    public static void Aufraeumen()
    {
        if (Programm is not { } programm ||
            Path.GetDirectoryName(programm) is not { } ordner) return;

        var stamm = Path.GetFileNameWithoutExtension(programm);
        _ = Task.Run(async () =>
        {
            for (var versuch = 0; versuch < 15; versuch++)
            {
                string[] reste;
                try
                {
                    reste = Directory.GetFiles(ordner, $"{stamm}.old*.exe")
                        .Append(Path.Combine(ordner, $"{stamm}.update.exe"))
                        .Where(File.Exists).ToArray();
                }
                catch (IOException) { return; }
                catch (UnauthorizedAccessException) { return; }

                if (reste.Length == 0 || reste.All(LoescheStill)) return;
                await Task.Delay(TimeSpan.FromSeconds(2));
            }
        });
    }

    private static async Task LadeDateiAsync(Uri quelle, string ziel,
                                             IProgress<double>? fortschritt,
                                             CancellationToken token)
    {
        using var antwort = await Http.GetAsync(quelle,
            HttpCompletionOption.ResponseHeadersRead, token);
        if (!antwort.IsSuccessStatusCode)
            throw new AktualisierungsFehler($"HTTP {(int)antwort.StatusCode}.");

        var gesamt = antwort.Content.Headers.ContentLength;
        await using var strom = await antwort.Content.ReadAsStreamAsync(token);
        await using var datei = File.Create(ziel);
        var puffer = new byte[81920];
        long gelesen = 0;
        int n;
        while ((n = await strom.ReadAsync(puffer, token)) > 0)
        {
            await datei.WriteAsync(puffer.AsMemory(0, n), token);
            gelesen += n;
            if (gesamt is > 0)
                fortschritt?.Report((double)gelesen / gesamt.Value);
        }
    }

    /// <summary>Echte SolsaRen-Fassung und <u>neuere</u> als das laufende Programm?</summary>
    private static void PruefeFassung(string neueExe)
    {
        var info = FileVersionInfo.GetVersionInfo(neueExe);
        var produkt = info.ProductName ?? string.Empty;
        var original = info.OriginalFilename ?? string.Empty;
        if (!(produkt.Contains("SolsaRen", StringComparison.OrdinalIgnoreCase)
              || original.StartsWith("SolsaRen", StringComparison.OrdinalIgnoreCase)))
            throw new AktualisierungsFehler(Texts.Current["UpdateDateiFalsch"]);

        // Nur die ersten drei Zahlen vergleichen: "3.3.2.0" und "3.3.2"
        // müssen denselben Wert ergeben, sonst hielte sich dieselbe Fassung
        // für neuer.
        if (!System.Version.TryParse(info.FileVersion, out var neu) ||
            !System.Version.TryParse(LicenseGate.Version, out var alt) ||
            Dreistellig(neu) <= Dreistellig(alt))
            throw new AktualisierungsFehler(Texts.Current["UpdateDateiFalsch"]);
    }

    private static Version Dreistellig(Version v) => new(v.Major, v.Minor, Math.Max(0, v.Build));

    private static string AltPfad(string programm) =>
        Path.Combine(Path.GetDirectoryName(programm)!,
                     Path.GetFileNameWithoutExtension(programm) + ".old.exe");

    private static bool Beschreibbar(string ordner)
    {
        var probe = Path.Combine(ordner, $".solsaren-schreibprobe-{Guid.NewGuid():N}");
        try { File.WriteAllBytes(probe, []); File.Delete(probe); return true; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { return false; }
    }

    /// <summary>Löscht, falls nichts daran hängt; <c>true</c> bei Erfolg.</summary>
    private static bool LoescheStill(string pfad)
    {
        try { if (File.Exists(pfad)) File.Delete(pfad); return true; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        { return false; }
    }

    private static string Sauber(string text) =>
        new(text.Where(z => char.IsAsciiLetterOrDigit(z) || z == '.').ToArray());
}
