namespace SolsaRen.Core.Academy;

/// <summary>Kennzeichnung eines Worts im Vergleich von Soll und Erkanntem.</summary>
public enum DiffArt
{
    Richtig,
    Fehlt,
    Zuviel,
}
