namespace SolsaRen.App.Services;

// Eine angezeigte Fehlermeldung — für Software- wie Datenpaket-Aktualisierungen.
public sealed class AktualisierungsFehler(string meldung) : Exception(meldung);
