namespace SolsaRen.App.ViewModels;

// Eine Wertekachel unterm Gefechtsstreifen:
// der Wert des gerade Gesagten – Höhe, Geschwindigkeit, Kurs, Squawk, QNH, Frequenz –
// aus den bereits geparsten, korrigierten Anweisungen gelesen, niemals neu interpretiert.
public sealed record ReadoutValue(string Label, string Prefix, string Value, string Unit, string Symbol = "");
