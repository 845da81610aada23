namespace SolsaRen.Licensing;

/// <summary>
/// Ergebnis einer Lizenzprüfung.
/// </summary>
public enum LicenseState
{
    /// <summary>Lizenz gültig – Start freigegeben.</summary>
    Valid,
    /// <summary>Seriennummer beim Lizenz-Server unbekannt.</summary>
    Unknown,
    /// <summary>Lizenz gesperrt.</summary>
    Blocked,
    /// <summary>Seriennummer gehört bereits zu einem anderen Gerät.</summary>
    BoundToOtherDevice,
    /// <summary>Lizenz abgelaufen.</summary>
    Expired,
    /// <summary>Server nicht erreichbar.</summary>
    ServerUnreachable,
    /// <summary>Keine Lizenz auf diesem Gerät hinterlegt.</summary>
    NotActivated
}
