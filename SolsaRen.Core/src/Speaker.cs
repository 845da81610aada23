namespace SolsaRen.Core;

/// <summary>Wer einen Funkspruch spricht.</summary>
public enum Speaker
{
    Unknown,
    Controller,
    Pilot,
}
