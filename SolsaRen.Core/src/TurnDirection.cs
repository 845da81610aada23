namespace SolsaRen.Core;

/// <summary>Drehrichtung einer Kursanweisung; None ohne genannte Richtung.</summary>
public enum TurnDirection
{
    None,
    Left,
    Right,
}
