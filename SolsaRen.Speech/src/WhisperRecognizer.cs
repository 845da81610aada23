/*
 * Transcribes audio sample arrays, treated as 16000 samples per second, with one Whisper model.
 * Each transcription uses a cached processor for its combination of decoding mode, audio context
 * size and prompt. TranscribeAsync runs one mode chosen by PreferBeamSearch, while
 * TranscribeCandidatesAsync runs all three modes in order and keeps the distinct non-empty texts.
 * Processors are built lazily under a lock from the one factory created in the constructor. The
 * static selector below sets the native runtime order once, before any library is loaded.
 */
using Whisper.net;
using Whisper.net.Ggml;
using Whisper.net.LibraryLoader;

namespace SolsaRen.Speech;

/// <summary>
/// Spracherkennung über whisper.net (whisper.cpp), mit wählbarem Backend (Vulkan, CUDA oder CPU).
/// </summary>
public sealed class WhisperRecognizer : ISpeechRecognizer, IDisposable
{
    /// <summary>
    /// Cache limit. When it is reached, every cached processor is disposed and the cache starts
    /// empty again; no single entry is evicted.
    /// </summary>
    const int MaxProcessoren = 12;

    /// <summary>
    /// Indexes 0 and 1 are used by TranscribeAsync. The order also decides which mode's result
    /// survives when TranscribeCandidatesAsync drops a duplicate text.
    /// </summary>
    static readonly Modus[] Modi =
    [
        new Modus("greedy", true, false),
        new Modus("beam", true, true),
        new Modus("greedy-ohne-prompt", false, false),
    ];

    readonly WhisperFactory factory;
    readonly int threads;
    readonly string modelPath;
    readonly string name;
    readonly object sync = new();
    readonly Dictionary<string, WhisperProcessor> processors = new();
    bool beamSearch;
    bool kurzerKontext;

    /// <param name="modelPath">Pfad zu einem GGML-Modell (ggml-*.bin)</param>
    /// <param name="threads">CPU-Threads; null = entsprechend der Leistungswahl</param>
    public WhisperRecognizer(string modelPath, int? threads = null)
    {
        if (!File.Exists(modelPath))
            throw new FileNotFoundException("Whisper-Modell nicht gefunden: " + modelPath, modelPath);

        this.modelPath = modelPath;
        // For example, "models/ggml-base.bin" gives "whisper/base".
        name = "whisper/" + Path.GetFileNameWithoutExtension(modelPath).Replace("ggml-", string.Empty);
        factory = WhisperFactory.FromPath(modelPath);
        // An explicit thread count always wins over the automatic choice.
        this.threads = threads ?? Leistungswahl.Threads(Leistungsstufe.Auto);
    }

    /// <inheritdoc />
    public string Name => name;

    /// <summary>Modellpfad.</summary>
    public string ModelPath => modelPath;

    /// <summary>true = transkribiert mit Beam-Search-Dekodierung (bessere Qualität, langsamer).</summary>
    public bool PreferBeamSearch
    {
        get => beamSearch;
        set => beamSearch = value;
    }

    /// <summary>
    /// true = verkleinerter Encoder-Kontext für kurze Sprachsegmente. Spart Rechenzeit.
    /// </summary>
    public bool KurzerKontext
    {
        get => kurzerKontext;
        set => kurzerKontext = value;
    }

    /// <summary>
    /// Rechnet ein Sprachsegment auf die kleinste 256er-Kachel von 256..1500 um – nur so viel
    /// Encoder-Kontext wie nötig.
    /// </summary>
    public static int Kontextgroesse(int proben)
    {
        // At 50 tokens per second of audio plus 64 spare tokens, 3 s (48000 samples) gives
        // 150+64=214, which rounds up to 256. 10 s gives 564, which rounds up to 768. 30 s gives
        // 1564, which rounds up to 1792 and is clamped to 1500. Zero samples still yields 256.
        var token = (int)Math.Ceiling(proben / 16000.0 * 50.0) + 64;
        return Math.Clamp((int)Math.Ceiling(token / 256.0) * 256, 256, 1500);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Jede Kombination aus Dekodiermodus, Kontextgröße und Prompt nutzt einen eigenen,
    /// zwischengespeicherten <see cref="WhisperProcessor"/>.
    /// </remarks>
    public Task<TranscriptionResult> TranscribeAsync(float[] samples, string prompt = "", CancellationToken cancellationToken = default)
    {
        return TranscribeModeAsync(beamSearch ? Modi[1] : Modi[0], samples, prompt, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TranscriptionResult>> TranscribeCandidatesAsync(float[] samples, string prompt = "", CancellationToken cancellationToken = default)
    {
        // Empty input yields a list with one empty result, never an empty list.
        if (samples.Length == 0) return [TranscriptionResult.Empty];

        var ergebnisse = new List<TranscriptionResult>();
        var gesehen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var modus in Modi)
        {
            var ergebnis = await TranscribeModeAsync(modus, samples, prompt, cancellationToken).ConfigureAwait(false);
            // Texts are compared case-insensitively, and the first mode that produces a given text
            // keeps it.
            if (ergebnis.Text.Length > 0 && gesehen.Add(ergebnis.Text)) ergebnisse.Add(ergebnis);
        }
        return ergebnisse.Count > 0 ? ergebnisse : [TranscriptionResult.Empty];
    }

    async Task<TranscriptionResult> TranscribeModeAsync(Modus modus, float[] samples, string prompt, CancellationToken cancellationToken)
    {
        if (samples.Length == 0) return TranscriptionResult.Empty;

        // A size of 0 leaves the builder's default context. Every distinct short-context size
        // becomes part of the cache key, which is why the cache can fill up.
        var processor = GetProcessor(modus, prompt, kurzerKontext ? Kontextgroesse(samples.Length) : 0);
        // The duration comes from the sample count alone. The stopwatch starts after the processor
        // lookup, so building a processor is not counted in the elapsed time.
        var dauer = TimeSpan.FromSeconds(samples.Length / 16000d);
        var segmente = new List<TranscribedSegment>();
        var watch = System.Diagnostics.Stopwatch.StartNew();
        await foreach (var segment in processor.ProcessAsync(samples, cancellationToken))
        {
            var text = segment.Text.Trim();
            // Whitespace-only segments are dropped, so a result may contain no segments.
            if (text.Length > 0) segmente.Add(new TranscribedSegment(segment.Start, segment.End, text, ErmittleKonfidenz(segment)));
        }
        watch.Stop();

        return new TranscriptionResult(segmente, dauer, watch.Elapsed);
    }

    static float ErmittleKonfidenz(SegmentData segment)
    {
        // A positive segment probability is used as is. Otherwise the mean of the token
        // probabilities is used, or 0 when there are no tokens.
        if (segment.Probability > 0f) return segment.Probability;

        float summe = 0f;
        var anzahl = 0;
        foreach (var token in segment.Tokens)
        {
            summe += token.Probability;
            anzahl++;
        }
        return anzahl != 0 ? summe / anzahl : 0f;
    }

    WhisperProcessor GetProcessor(Modus modus, string prompt, int kontextgroesse)
    {
        var mitPrompt = modus.BiasPrompt ? prompt : string.Empty;
        // For example, "beam|768|Hallo". Because the "greedy-ohne-prompt" mode blanks the prompt,
        // all prompts share one processor for that mode.
        var key = modus.Key + '|' + kontextgroesse + '|' + mitPrompt;
        lock (sync)
        {
            if (processors.TryGetValue(key, out var existing)) return existing;

            // verwaiste Processoren (deren Kontext-Variante nie mehr genutzt wird) sonst nie freigegeben
            if (processors.Count >= MaxProcessoren)
            {
                foreach (var proc in processors.Values) proc.Dispose();
                processors.Clear();
            }

            // The language is fixed to German. WithNoContext stops earlier transcribed text from
            // conditioning the next run.
            var builder = factory.CreateBuilder()
                .WithLanguage("de")
                .WithThreads(threads)
                .WithTokenTimestamps()
                .WithNoContext();

            builder = modus.BeamSearch
                ? builder.WithBeamSearchSamplingStrategy()
                : builder.WithGreedySamplingStrategy();

            // A whitespace-only prompt is not passed on, but it still yields its own cache key.
            if (!string.IsNullOrWhiteSpace(mitPrompt))
                builder = builder.WithPrompt(mitPrompt);

            if (kontextgroesse > 0)
                builder = builder.WithAudioContextSize(kontextgroesse);

            var processor = builder.Build();
            processors[key] = processor;
            return processor;
        }
    }

    public void Dispose()
    {
        lock (sync)
        {
            // Processors are disposed before the factory that created them.
            foreach (var processor in processors.Values) processor.Dispose();
            processors.Clear();
        }
        factory.Dispose();
    }

    /// <summary>
    /// Key names the mode in the cache key. BiasPrompt decides whether the caller's prompt is used.
    /// </summary>
    sealed record Modus(string Key, bool BiasPrompt, bool BeamSearch);
}

/// <summary>
/// Wählt vor dem ersten Laden einer Whisper-Bibliothek die Runtime (auto / Vulkan / CUDA / CPU).
/// </summary>
public static class WhisperRuntimeSelector
{
    static readonly object ladesync = new();
    static SpeechBackend wunsch = SpeechBackend.Automatic;
    static bool konfiguriert;

    /// <summary>Legt die gewünschten Runtimes fest. Folgeaufrufe wirken nicht mehr – muss früh beim App-Start laufen.</summary>
    public static void Configure(SpeechBackend backend = SpeechBackend.Automatic)
    {
        lock (ladesync)
        {
            // Later calls change nothing, even with a different backend.
            if (konfiguriert) return;
            // Automatic, or any other value, tries Vulkan, then CUDA, then CPU.
            RuntimeLibrary[] ordnung = backend switch
            {
                SpeechBackend.Vulkan => [RuntimeLibrary.Vulkan],
                SpeechBackend.Cuda => [RuntimeLibrary.Cuda],
                SpeechBackend.Cpu => [RuntimeLibrary.Cpu],
                _ => [RuntimeLibrary.Vulkan, RuntimeLibrary.Cuda, RuntimeLibrary.Cpu],
            };
            RuntimeOptions.RuntimeLibraryOrder = [.. ordnung];
            wunsch = backend;
            konfiguriert = true;
        }
    }

    /// <summary>Gewünschtes Backend (nach Configure).</summary>
    public static SpeechBackend Wunsch { get => wunsch; private set => wunsch = value; }

    /// <summary>Tatsächlich geladene Runtime (nach dem ersten Erkennungslauf).</summary>
    public static string? LoadedRuntime => RuntimeOptions.LoadedLibrary?.ToString();
}
