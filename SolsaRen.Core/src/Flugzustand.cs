namespace SolsaRen.Core;

/// <summary>Aktueller Hoehen- und Vertikalzustand aus dem Simulator.</summary>
public sealed record Flugzustand(double HoeheFuss, double DruckhoeheFuss, double SteigrateFpm, bool AmBoden);
