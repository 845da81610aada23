namespace SolsaRen.Core;

/// <summary>Sprache der Oberfläche; Englisch ist die Sprache des ersten Starts.</summary>
public enum Language
{
    English,
    German,
}
