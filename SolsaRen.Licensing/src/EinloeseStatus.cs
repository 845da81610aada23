namespace SolsaRen.Licensing;

/// <summary>Ergebnis der Code-Einlösung am Server.</summary>
public enum EinloeseStatus
{
    /// <summary>
    /// The numbers are set explicitly, so reordering members keeps each value. Changing a number
    /// changes what any stored or transmitted value means.
    /// </summary>
    Ok = 0,
    /// <summary>Code nicht gefunden.</summary>
    CodeUnbekannt = 1,
    /// <summary>Code bereits eingelöst.</summary>
    CodeVerbraucht = 2,
    /// <summary>Code braucht eine gültige Grund-Lizenz – die hat das Gerät nicht.</summary>
    StandardFehlt = 3,
    /// <summary>Das Gerät hat schon eine Dauer-Lizenz.</summary>
    BereitsDauerhaft = 4,
    /// <summary>Zu viele Versuche dieses Geräts.</summary>
    ZuVieleVersuche = 5,
    /// <summary>Lizenz ungültig.</summary>
    LizenzUngueltig = 6
}
