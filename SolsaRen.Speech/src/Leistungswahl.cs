namespace SolsaRen.Speech
{
    /// <summary>
    /// Abbildung der Leistungsstufe auf konkrete Rechenressourcen: Threadzahl und Sprachmodell.
    /// Bewußt ohne Abhängigkeiten — bestimmt Entscheiden und Testen deterministisch.
    /// </summary>
    public static class Leistungswahl
    {
        /// <summary>Threadzahl aus den Prozessor-Kernen: die Hälfte (gerundet nach unten), mindestens 2, höchstens 6 (leicht: höchstens 3).</summary>
        public static int Threads(Leistungsstufe stufe)
            => Math.Clamp(Environment.ProcessorCount / 2, 2, stufe == Leistungsstufe.Light ? 3 : 6);

        /// <summary>Modell: leicht = klein(englisch); Qualität = turbo; automatisch = turbo nur mit erkannter Grafikkarte.</summary>
        public static SpeechModelInfo Modell(Leistungsstufe stufe, bool grafikkarteBekannt) => stufe switch
        {
            Leistungsstufe.Light => SpeechModelCatalog.SmallEn,
            Leistungsstufe.Quality => SpeechModelCatalog.LargeV3Turbo,
            _ => grafikkarteBekannt ? SpeechModelCatalog.LargeV3Turbo : SpeechModelCatalog.SmallEn,
        };
    }
}
