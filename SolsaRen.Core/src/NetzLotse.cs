namespace SolsaRen.Core;

/// <summary>Ein Lotse im Netz; <paramref name="Typ"/> ist die Art aus <see cref="NetzLeser.TypAus"/>.</summary>
public sealed record NetzLotse(string Callsign, string Frequenz, string Typ, double? Breite, double? Laenge);
