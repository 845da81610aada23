namespace SolsaRen.App.Services;

/// <summary>Welcher Simulator läuft; die Vorgabe heißt: keiner.</summary>
public enum SimArt
{
    Keiner,
    Msfs,
    XPlane,
}
