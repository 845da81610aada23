namespace SolsaRen.App.Services;

/// <summary>
/// Ein Eintrag der Mikrofonliste – Gerätenummer und Name. Die Nummer steht
/// als eigenes Feld mit, damit Einträge mit gleichem oder leerem Namen
/// unterscheidbar bleiben.
/// </summary>
public sealed record MikrofonEintrag(int Nummer, string Name);
