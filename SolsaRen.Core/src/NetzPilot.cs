namespace SolsaRen.Core;

/// <summary>Ein Pilot im Netz, mit Position und Flugplan.</summary>
public sealed record NetzPilot(
    string Callsign,
    double Breite,
    double Laenge,
    int Geschwindigkeit,
    int Hoehe,
    bool AmBoden,
    string Flugzeug,
    string Von,
    string Nach,
    string Route,
    string Bemerkungen);
