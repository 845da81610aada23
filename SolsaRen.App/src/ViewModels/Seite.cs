namespace SolsaRen.App.ViewModels;

/// <summary>Die Seiten des Hauptfensters; die Navigation und die Sichtbarkeit der Ansichten nutzen diese Namen.</summary>
public enum Seite
{
    Live,
    Verlauf,
    Einstellungen,
    Academy,
    Lizenz,
}
