namespace SolsaRen.Speech
{
    /// <summary>
    /// Mindestvertrag jeder Spracherkennung: Audio rein, <see cref="TranscriptionResult"/> raus. Die Aufnahme
    /// streamt die Sprachabschnitte per VAD unterteilt; jeder übergibt ihr Audio einzeln. <see cref="Name"/>
    /// erleichtert das Vergleichen verschiedener Engines.
    /// </summary>
    public interface ISpeechRecognizer : IDisposable
    {
        /// <summary>
        /// Identifies the engine when results from several recognizers are compared side by side.
        /// </summary>
        string Name { get; }

        /// <param name="samples">16-kHz-/16-Bit-mono-PCM-Audio als 32-Bit-Floats.</param>
        /// <param name="prompt">Freier Leitausdruck (Callsigns, Fraktionsnamen, häufige Funksprüche).
        /// Leer/ignoriert, falls nicht unterstützt.</param>
        Task<TranscriptionResult> TranscribeAsync(
            float[] samples, string prompt = "", CancellationToken cancellationToken = default);

        /// <summary>
        /// Liste der Alternativ-Hypothesen mit abnehmender Konfidenz. Engines ohne Beam-/n-best-Ausgabe liefern
        /// das Top-Ergebnis als Einzeltreffer.
        /// </summary>
        public async Task<IReadOnlyList<TranscriptionResult>> TranscribeCandidatesAsync(
            float[] samples, string prompt = "", CancellationToken cancellationToken = default)
            => [await TranscribeAsync(samples, prompt, cancellationToken).ConfigureAwait(false)];
    }
}
