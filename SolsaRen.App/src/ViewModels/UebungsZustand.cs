namespace SolsaRen.App.ViewModels;

/// <summary>Wo eine Übung der Akademie gerade steht.</summary>
public enum UebungsZustand
{
    Auswahl,
    LotseSpricht,
    WarteAufAntwort,
    Aufnahme,
    Auswertung,
    Ergebnis,
    PhaseFertig,
}
