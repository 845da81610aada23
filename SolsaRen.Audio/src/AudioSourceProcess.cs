namespace SolsaRen.Audio;

/// <summary>Ein Prozess, dessen Ton als Aufnahmequelle angeboten wird.</summary>
public sealed record AudioSourceProcess(int ProcessId, string ProcessName, string WindowTitle, bool IsKnownPilotClient)
{
    /// <summary>Pseudo-Id für die Quelle „gesamter Rechnerton".</summary>
    public const int SystemWideId = 0;

    /// <summary>
    /// Relies on no real process being offered with id 0.
    /// </summary>
    public bool IsSystemWide => ProcessId == SystemWideId;

    /// <summary>
    /// Example: ProcessName "xPilot" and title "Main" show as "xPilot — Main"; a blank title shows
    /// only the name.
    /// </summary>
    public string DisplayName =>
        string.IsNullOrWhiteSpace(WindowTitle) ? ProcessName : ProcessName + " — " + WindowTitle;
}
