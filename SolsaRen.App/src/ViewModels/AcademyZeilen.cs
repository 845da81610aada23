using SolsaRen.App.Services;
using SolsaRen.Core.Academy;

namespace SolsaRen.App.ViewModels;

/// <summary>Eine Zeile der Phasenleiter.</summary>
public sealed record PhasenZeile(Szenario Szenario, Phase Phase, string Titel, string Umfang,
    string Bestwert, bool Erledigt);

/// <summary>Erfolgsquote je Flughafen.</summary>
public sealed record FlughafenZeile(string Icao, string Text, double Prozent);

/// <summary>
///   Eine Benotungskategorie des Phasenprüfers.
/// </summary>
public sealed record Kategorie(string Name, int Punkte);
