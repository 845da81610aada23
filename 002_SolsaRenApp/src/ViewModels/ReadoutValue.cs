namespace SolsaRen.App.ViewModels;

// Eine Wertekachel unterm Gefechtsstreifen (VHF-Kartensprache 2.0, docs/vhf-designvorschlag.md §2.3):
// der Wert des gerade Gesagten – Höhe, Geschwindigkeit, Kurs, Squawk, QNH, Frequenz –
// aus den bereits geparsten, korrigierten Anweisungen gelesen, niemals neu interpretiert.
public sealed record ReadoutValue(string Label, string Prefix, string Value, string Unit, string Symbol = "");
