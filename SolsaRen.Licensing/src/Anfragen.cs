namespace SolsaRen.Licensing;

/// <summary>Version-2-Prüfung, mit oder ohne Aktivierung dieses Rechners.</summary>
public sealed record AktivierungsAnfrage(
    string Key,
    string HardwareId,
    string MachineName,
    string Version,
    IReadOnlyList<string> PreviousHardwareIds);

/// <summary>Einlösen eines Freigabe- oder Reaktivierungscodes.</summary>
public sealed record EinloeseAnfrage(string Key, string HardwareId, string Code);

/// <summary>Freigabe eines Geräts der Lizenz.</summary>
public sealed record FreigabeAnfrage(string Key, string HardwareId, string DeviceId);
