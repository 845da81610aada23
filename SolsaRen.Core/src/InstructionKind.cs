namespace SolsaRen.Core;

/// <summary>Art einer ATC-Anweisung, für Kacheln und Gruppierung.</summary>
public enum InstructionKind
{
    Altitude,
    Vector,
    Speed,
    Transponder,
    Pressure,
    Frequency,
    Ground,
    Runway,
    Approach,
    Clearance,
    Information,
}
