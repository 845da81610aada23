namespace SolsaRen.Core.Academy;

/// <summary>Vorlagenbestandteil</summary>
public sealed record VorlagenTeil(string Text, string? Platzhalter);
