namespace SolsaRen.Audio;

/// <summary>Ein aktives Wiedergabegerät mit stabiler Endpunkt-Id.</summary>
public sealed record AusgabeGeraet(string Id, string Name, bool IstStandard);
