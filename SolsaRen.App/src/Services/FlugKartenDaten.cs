using SolsaRen.Core;

namespace SolsaRen.App.Services;

/// <summary>Was die Karte und der Clip eines Flugs zeigen.</summary>
public sealed record FlugKartenDaten(string Rufzeichen, string Von, string Nach, string Flugzeug, DateTime Zeit, FlugBilanz Bilanz);
