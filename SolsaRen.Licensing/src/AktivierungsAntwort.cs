namespace SolsaRen.Licensing;

/// <summary>
/// Antwort auf eine Version-2-Prüfung: Zustand und Meldung, dazu was der Server bei Erfolg mitschickt —
/// den signierten Berechtigungs-Token, das Ablaufdatum und eine neuere Fassung.
/// </summary>
public sealed record AktivierungsAntwort(
    LicenseState State,
    string Message,
    string? Token = null,
    DateTime? ExpiresAt = null,
    string? NewerVersion = null);
