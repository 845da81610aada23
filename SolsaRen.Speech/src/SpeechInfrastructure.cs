namespace SolsaRen.Speech
{
    /// <summary>Ein transkribierter Abschnitt mit Zeitmarken relativ zum Audiobeginn.</summary>
    /// <param name="Confidence">0–1 (unbekannt = 0).</param>
    public sealed record TranscribedSegment(TimeSpan Start, TimeSpan End, string Text, float Confidence);

    /// <summary>
    /// Ergebnis einer Transkription inklusive Wandelverhältnis (RTF = Audiolänge / Wandlungszeit).
    /// Kann mehrere Abschnitte enthalten.
    /// </summary>
    public sealed record TranscriptionResult(
        IReadOnlyList<TranscribedSegment> Segments, TimeSpan AudioDuration, TimeSpan ProcessingTime)
    {
        /// <summary>
        /// Shared instance with no segments and zero times; Text is empty and Confidence and
        /// RealTimeFactor are 0.
        /// </summary>
        public static TranscriptionResult Empty { get; } =
            new([], TimeSpan.Zero, TimeSpan.Zero);

        /// <summary>
        /// Segments are trimmed and joined by single spaces, then double spaces collapsed once, so
        /// "a" and "b" give "a b".
        /// </summary>
        public string Text => string.Join(' ', Segments.Select(s => s.Text.Trim())).Replace("  ", " ").Trim();
        public float Confidence => Segments.Count == 0 ? 0f : Segments.Average(s => s.Confidence);

        /// <summary>Höher als 1 = schneller als in Echtzeit.</summary>
        public double RealTimeFactor => ProcessingTime.TotalSeconds <= 0
            ? 0
            : AudioDuration.TotalSeconds / ProcessingTime.TotalSeconds;
    }
}
