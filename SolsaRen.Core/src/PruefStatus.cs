namespace SolsaRen.Core;

/// <summary>Ergebnis eines Prüfpunkts im Readback.</summary>
public enum PruefStatus
{
    Richtig,
    Falsch,
    Fehlt,
}
