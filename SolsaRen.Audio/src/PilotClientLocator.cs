using System.Diagnostics;

namespace SolsaRen.Audio;

/// <summary>
/// Findet Prozesse von Netz-Funkclients, deren Ton aufgenommen werden soll.
/// </summary>
/// <remarks>
/// Erkannt wird an Prozessen, nicht an Fenstern: ein Funkclient, der in die
/// Taskleiste minimiert ist, bleibt hörbar, hat aber womöglich keinen Fenstertitel.
/// </remarks>
public static class PilotClientLocator
{
    /// <summary>
    /// Bekannte Netz-Clients, deren <see cref="Process.ProcessName"/> sicher genug ist,
    /// um auch ohne sichtbares Fenster angeboten zu werden.
    /// </summary>
    private static readonly string[] KnownClients =
    [
        "vPilot",
        "xPilot",
        "swift",
        "swiftguistd",
        "swiftcore",
        "swiftlauncher",
        "TrackAudio",
        "AudioForVATSIM",
        "pilot_core_msfs",
        "pilot_core",
        "PilotUI",
        "Altitude",
        "IvAp",
        "IvAe",
    ];

    /// <summary>Dateinamen mit versionsgebundenem Zusatz.</summary>
    private static readonly string[] KnownPrefixes = ["pilot_core"];

    /// <summary>
    /// Clients, die in der Sortierung hinter den übrigen erkannten Clients stehen.
    /// </summary>
    private static readonly string[] SilentShells = ["PilotUI"];

    /// <summary>Hinweise in den eingebetteten Dateiinfos.</summary>
    private static readonly string[] NetworkMarkers = ["IVAO", "VATSIM", "International Virtual Aviation"];

    /// <summary>Alle erkannten Netz-Clients ohne die systemweite Quelle.</summary>
    public static IReadOnlyList<AudioSourceProcess> FindPilotClients() =>
        ListCandidates().Where(p => p.IsKnownPilotClient && !p.IsSystemWide).ToList();

    /// <summary>
    /// Was in der Erfassung anzubieten ist.
    /// </summary>
    /// <remarks>
    /// Gibt es erkannte Netz-Clients, werden nur diese und die systemweite Quelle
    /// angeboten; sonst alle Kandidaten.
    /// </remarks>
    public static IReadOnlyList<AudioSourceProcess> ListSources()
    {
        IReadOnlyList<AudioSourceProcess> alle = ListCandidates();
        List<AudioSourceProcess> netze = alle.Where(p => p.IsKnownPilotClient && !p.IsSystemWide).ToList();
        // Without any recognised client the full candidate list is returned unchanged, system-wide
        // source included.
        if (netze.Count == 0)
            return alle;

        // The system-wide entry stays last, after the recognised clients.
        netze.AddRange(alle.Where(p => p.IsSystemWide));
        return netze;
    }

    /// <summary>
    /// Sortierschlüssel: erkannte Clients zuerst, <see cref="SilentShells"/> dahinter,
    /// alle übrigen Prozesse zuletzt.
    /// </summary>
    public static int Rank(string processName) =>
        LooksLikePilotClient(processName)
            ? SilentShells.Contains(processName, StringComparer.OrdinalIgnoreCase) ? 1 : 2
            : 0;

    /// <summary>
    /// Prüft Prozessname und optional Dateiinfos auf einen bekannten Netz-Client.
    /// </summary>
    public static bool LooksLikePilotClient(string processName, string? company = null, string? product = null,
        string? description = null)
    {
        // The name check comes first so that reading file info is not needed for known names; the
        // prefix covers names with a version suffix, e.g. "pilot_core" followed by more
        // characters.
        if (!string.IsNullOrWhiteSpace(processName) &&
            (KnownClients.Contains(processName, StringComparer.OrdinalIgnoreCase) ||
             KnownPrefixes.Any(p => processName.StartsWith(p, StringComparison.OrdinalIgnoreCase))))
            return true;

        // Null or blank fields are skipped; any one field containing a marker, case-insensitively,
        // is enough.
        foreach (string? feld in new[] { company, product, description })
        {
            if (string.IsNullOrWhiteSpace(feld))
                continue;

            foreach (string marker in NetworkMarkers)
                if (feld.Contains(marker, StringComparison.OrdinalIgnoreCase))
                    return true;
        }

        return false;
    }

    /// <summary>
    /// Sämtliche Prozesse, die ein Fenster mit Titel führen oder nach Name bzw.
    /// Dateiinfo wie ein Netz-Client aussehen, dazu zuletzt die systemweite Quelle.
    /// </summary>
    public static IReadOnlyList<AudioSourceProcess> ListCandidates()
    {
        List<AudioSourceProcess> ergebnis = new();
        // Every Process is disposed in finally, also when it is skipped with continue.
        foreach (Process process in Process.GetProcesses())
        {
            try
            {
                string? name = process.ProcessName;
                if (string.IsNullOrWhiteSpace(name))
                    continue;

                // Reading MainModule can throw for protected or differently sized processes;
                // ReadVersionInfo then returns null and only the name counts.
                bool network = LooksLikePilotClient(name) || LooksLikePilotClient(name, ReadVersionInfo(process));

                // Ohne Marker nur, wer einen Fenstertitel führt.
                string fenster;
                // A failing title read counts as no title, so a recognised client without a window
                // is still kept.
                try { fenster = process.MainWindowTitle; } catch { fenster = string.Empty; }

                // Unrecognised processes without a window title are left out.
                if (!network && string.IsNullOrWhiteSpace(fenster))
                    continue;

                ergebnis.Add(new AudioSourceProcess(
                    ProcessId: process.Id,
                    ProcessName: name,
                    WindowTitle: fenster,
                    IsKnownPilotClient: network));
            }
            catch (InvalidOperationException)
            {
                // Prozess ist inzwischen beendet
                continue;
            }
            finally
            {
                process.Dispose();
            }
        }

        // Rank 2 for recognised clients, 1 for the listed shells, 0 for the rest; highest first,
        // then by name.
        List<AudioSourceProcess> geordnet = ergebnis
            .OrderByDescending(p => Rank(p.ProcessName))
            .ThenBy(p => p.ProcessName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Gesamter Rechnerton als letzte Quelle.
        geordnet.Add(new AudioSourceProcess(
            ProcessId: AudioSourceProcess.SystemWideId,
            ProcessName: SolsaRen.Core.Texts.Current["QuelleAllesVomRechner"],
            WindowTitle: string.Empty,
            IsKnownPilotClient: false));

        // The list always ends with the system-wide entry, so it is never empty.
        return geordnet;
    }

    /// <summary>
    /// Dateiinfos (Firma, Produkt, Beschreibung) als zweite Stufe der Erkennung.
    /// </summary>
    private static FileVersionInfo? ReadVersionInfo(Process process)
    {
        try
        {
            return process.MainModule?.FileVersionInfo;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Without file info this overload is false, so only the name-based check can match.
    /// </summary>
    private static bool LooksLikePilotClient(string name, FileVersionInfo? info) =>
        info is not null &&
        LooksLikePilotClient(name, info.CompanyName, info.ProductName, info.FileDescription);
}
