using System.Text.Json;

namespace SolsaRen.Licensing;

/// <summary>Was der Pilot an den Bestenlisten-Server meldet. Nie Name, E-Mail oder IP-Adresse.</summary>
public sealed record BestenlistenMeldung(
    string Key,
    string Machine,
    string Callsign,
    int Xp,
    int Level,
    int Streak,
    bool OptIn);

/// <summary>Antwort des Servers.</summary>
public sealed record BestenlistenAntwort(bool Ok, string Message);

/// <summary>Eine Zeile der Rangliste, so wie der Client sie anzeigt.</summary>
public sealed record BestenlistenZeile(int Rang, string Callsign, int Xp, int Level, int Streak);
